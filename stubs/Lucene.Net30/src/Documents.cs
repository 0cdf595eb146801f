// A stand-in for the documents part of Lucene.Net 3.0.3, which NuGet here does not serve: a Document of the
// 3.0.3 shape holds a served Lucene.Net 4.8 document; fields are turned into their 4.8 form when added.
extern alias L48;
using System;
using System.Globalization;
using D48 = L48::Lucene.Net.Documents;

namespace Lucene.Net.Documents
{
    public interface IFieldable
    {
        string Name { get; }
    }

    public abstract class AbstractField : IFieldable
    {
        protected AbstractField(string name) { Name = name; }

        public string Name { get; }

        internal abstract L48::Lucene.Net.Index.IIndexableField ToL48();
    }

    public sealed class Field : AbstractField
    {
        public enum Store { YES, NO }

        public enum Index { NO, ANALYZED, NOT_ANALYZED, NOT_ANALYZED_NO_NORMS, ANALYZED_NO_NORMS }

        readonly string value;
        readonly Store store;
        readonly Index index;

        public Field(string name, string value, Store store, Index index) : base(name)
        {
            if (value == null) throw new ArgumentNullException(nameof(value), "value cannot be null");
            if (store == Store.NO && index == Index.NO) throw new ArgumentException("it doesn't make sense to have a field that is neither indexed nor stored");
            this.value = value;
            this.store = store;
            this.index = index;
        }

        internal override L48::Lucene.Net.Index.IIndexableField ToL48() =>
            new D48.Field(Name, value, store == Store.YES ? D48.Field.Store.YES : D48.Field.Store.NO, (D48.Field.Index)Enum.Parse(typeof(D48.Field.Index), index.ToString()));
    }

    /// <summary>A numeric field (double), indexed for range queries and sorting, stored as its value.</summary>
    public sealed class NumericField : AbstractField
    {
        readonly Field.Store store;
        readonly bool index;
        double value;

        public NumericField(string name, Field.Store store, bool index) : base(name)
        {
            this.store = store;
            this.index = index;
        }

        /// <summary>
        /// Only double values can be set in this stub; Lucene.Net 3.0.3 also has SetIntValue,
        /// SetLongValue and SetFloatValue.
        /// </summary>
        public NumericField SetDoubleValue(double value)
        {
            this.value = value;
            return this;
        }

        internal override L48::Lucene.Net.Index.IIndexableField ToL48()
        {
            if (!index) return new D48.StoredField(Name, value);
            return new D48.DoubleField(Name, value, store == Field.Store.YES ? D48.Field.Store.YES : D48.Field.Store.NO);
        }
    }

    public sealed class Document
    {
        internal readonly D48.Document Inner;

        public Document() : this(new D48.Document()) { }

        internal Document(D48.Document inner) { Inner = inner; }

        public void Add(IFieldable field) => Inner.Add(((AbstractField)field).ToL48());

        /// <summary>The first stored value of the field, or null.</summary>
        public string Get(string name) => Inner.Get(name, CultureInfo.InvariantCulture);

        public string[] GetValues(string name) => Inner.GetValues(name, CultureInfo.InvariantCulture);
    }

    public static class DateTools
    {
        public enum Resolution { YEAR, MONTH, DAY, HOUR, MINUTE, SECOND, MILLISECOND }

        public static string DateToString(DateTime date, Resolution resolution) =>
            D48.DateTools.DateToString(date, (D48.DateResolution)Enum.Parse(typeof(D48.DateResolution), resolution.ToString()));
    }
}
