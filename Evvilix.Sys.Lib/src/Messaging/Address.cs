/*
 * Identifies a message target by endpoint name plus transporter name; two addresses match only
 * when both parts are equal, ignoring case.
 */
using System;

namespace Evvilix.Sys.Lib.Messaging
{
    [Serializable]
    public class Address
    {
        public string Endpoint { get; private set; }
        public string Transporter { get; private set; }

        public Address(string endpoint)
        {
            Endpoint = endpoint;
            Transporter = Transport.Name;
        }
        public Address(string endpoint, string transporter)
        {
            Endpoint = endpoint;
            Transporter = transporter;
        }

        public bool IsEqual(Address address)
        {
            if (address == null)
                return false;
            // Comparison ignores case, so "Orders"/"node1" equals "ORDERS"/"Node1"; two null
            // endpoints also count as equal.
            return string.Compare(Endpoint, address.Endpoint, true) == 0 &&
                   string.Compare(Transporter, address.Transporter, true) == 0;
        }
    }
}
