// Part of the Global server stand-in (stubs/GlobalServer): what every business component of it does. A
// component holds one current record as values by property id; the bc* calls set and read them.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Global_Srv
{
    public abstract class Component : IDisposable
    {
        internal readonly Db Db;
        /// <summary>The current record, by property id.</summary>
        protected readonly Dictionary<int, object> Values = new Dictionary<int, object>();
        /// <summary>The ids set by a caller since the record was fetched or started.</summary>
        protected readonly HashSet<int> Changed = new HashSet<int>();
        private readonly HashSet<int> m_readOnly = new HashSet<int>();
        protected bool DefaultsActive;
        private string m_lastError;

        internal Component(Db db)
        {
            Db = db;
        }

        /// <summary>The property ids the component knows.</summary>
        protected abstract bool Knows(int id);

        /// <summary>Checks a value set by a caller before it is taken; a return code.</summary>
        protected virtual int Check(int id, object value) => ReturnCodes.Success;

        /// <summary>Runs after a value was taken (defaults that follow from it).</summary>
        protected virtual void Taken(int id, object value) { }

        public int bcEstablishData() => ReturnCodes.Success;
        public int bcBindData() => ReturnCodes.Success;
        public int bcMinimumJoins(int on) => ReturnCodes.Success;

        public int bcSetDefaultValuesActive(int active)
        {
            DefaultsActive = active != 0;
            return ReturnCodes.Success;
        }

        public int bcSetReadOnly(int id, int readOnly)
        {
            if (!Knows(id))
                return Fail(ReturnCodes.ErrorInParameters, "Unknown property id " + id);
            if (readOnly != 0) m_readOnly.Add(id); else m_readOnly.Remove(id);
            return ReturnCodes.Success;
        }

        // Updates honour bcSetReadOnly; the bcSet* calls (search values, keys) do not.
        public int bcUpdateStr(int id, string value) => m_readOnly.Contains(id) ? ReadOnly(id) : Set(id, value);
        public int bcUpdateInt(int id, int value) => m_readOnly.Contains(id) ? ReadOnly(id) : Set(id, value);
        public int bcUpdateDouble(int id, double value) => m_readOnly.Contains(id) ? ReadOnly(id) : Set(id, value);
        public int bcSetInt(int id, int value) => Set(id, value);
        public int bcSetValueFromStr(int id, string value) => Set(id, value);
        public void bcSetTimeStamp(int id, DateTime value) => Set(id, value);

        /// <summary>The checks that follow a bcSetValueFromStr: the code of the last set of that id.</summary>
        public void bcPostRoutine(int id, out int result)
        {
            result = Record(id).TryGetValue(id, out var value) ? Check(id, value) : ReturnCodes.NoDataFound;
        }

        public string bcGetStr(int id) => Get(id) is object value ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
        public int bcGetInt(int id) => Get(id) is object value ? System.Convert.ToInt32(value, CultureInfo.InvariantCulture) : 0;
        public double bcGetDouble(int id) => Get(id) is object value ? System.Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0d;

        /// <summary>The text of a return code (taken as any number, as COM's late binding takes it).</summary>
        public string bcGetMessageText(object returnCode)
        {
            int code = System.Convert.ToInt32(returnCode, CultureInfo.InvariantCulture);
            return ReturnCodes.Text(code) + (code != ReturnCodes.Success && m_lastError != null ? ": " + m_lastError : string.Empty);
        }

        public void Dispose() { }

        /// <summary>The record an id belongs to (components with lines keep line ids in the current line).</summary>
        protected virtual Dictionary<int, object> Record(int id) => Values;

        protected object Get(int id) => Record(id).TryGetValue(id, out var value) ? value : null;

        protected int Set(int id, object value)
        {
            if (!Knows(id))
                return Fail(ReturnCodes.ErrorInParameters, "Unknown property id " + id);
            int code = Check(id, value);
            if (code != ReturnCodes.Success)
                return code;
            Record(id)[id] = value;
            Changed.Add(id);
            Taken(id, value);
            return ReturnCodes.Success;
        }

        private int ReadOnly(int id) => Fail(ReturnCodes.AccessDenied, "Property " + id + " is read-only");

        protected int Fail(int code, string message)
        {
            m_lastError = message;
            return code;
        }

        /// <summary>A value as the given type, or the type's default for none.</summary>
        protected static T As<T>(object value) =>
            value == null ? default(T) : (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
