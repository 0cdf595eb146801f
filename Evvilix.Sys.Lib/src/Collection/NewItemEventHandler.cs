/*
 * A delegate called with a SmartCollection and a new item, which returns a Boolean to the caller.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Collection
{
    public delegate Boolean NewItemEventHandler(SmartCollection sender, object item);
}
