/*
 * Search field codes, running from Name at 4700 to SearchName at 4703.
 */
using System;
namespace Evvilix.eShop.Web.Base
{
    [Serializable]
    public enum SearchFields
    {
        Name = 4700,
        Title,
        Field,
        SearchName,
    }
    
}
