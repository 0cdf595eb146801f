/*
 * Exception type that carries only a message.
 */
using System;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Convert; 
namespace Plugin.ProductInfoEditor {
    public class RepositoryException : Exception {
        public RepositoryException(string errorMessage) : base(errorMessage) { }
    }
}
