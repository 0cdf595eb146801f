/*
 * Feed settings, stamped at construction with the current Unix time in whole seconds; strict
 * defaults to true.
 */
using System;

namespace Plugin.Clerk.Models
{
    public class Config
    {
        public int timestamp { get; set; }
        public bool strict { get; set; } = true;

        public Config()
        {
            timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
