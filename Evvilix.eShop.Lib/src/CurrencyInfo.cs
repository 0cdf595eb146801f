/*
 * Holds one currency's number, name and three rounding steps with their amount limits, and rounds
 * an amount by the step its size selects.
 */
using System;

namespace Evvilix.eShop.Lib
{
    [Serializable]
    public class CurrencyInfo
    {
        public int CurrencyNumber {get; set;}
        public string CurrencyName {get; set;}
        public decimal TruncateAmount1 {get; set;}
        public decimal TruncateAmount2 {get; set;}
        public decimal TruncateAmount3 {get; set;}
        public decimal TruncateLimit1 {get; set;}
        public decimal TruncateLimit2 {get; set;}
        public decimal TruncateLimit3 {get; set;}

        public decimal TruncateAmount(decimal amount)
        {
            var truncate = decimal.Zero;
            var absAmount = Math.Abs(amount);
            // Among the steps whose limit the absolute amount reaches, the largest positive step
            // wins; a step of zero or less never applies.
            if (absAmount >= TruncateLimit1 && TruncateAmount1 > truncate) truncate = TruncateAmount1;
            if (absAmount >= TruncateLimit2 && TruncateAmount2 > truncate) truncate = TruncateAmount2;
            if (absAmount >= TruncateLimit3 && TruncateAmount3 > truncate) truncate = TruncateAmount3;
            if (truncate <= 0 || amount == 0) return amount;
            // Up to one step gives one full step; larger values round to the nearest multiple
            // (midpoint to even), e.g. step 0.05 turns -1.23 into -1.25.
            decimal absDec = absAmount <= truncate ? truncate : (Math.Round(absAmount/truncate)*truncate);
            return amount < 0 ? (0 - absDec) : absDec;
        }
    }
}
