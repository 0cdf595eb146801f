/*
 * Fills in display names for model properties that have none. The data-annotations base builds the
 * metadata first. IsTransformRequired then checks the property's attributes, and when neither
 * DisplayName nor Display is present, the property name is humanized in title case.
 */
namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Web.Mvc;

    using Humanizer;

    public class HumanizerMetadataProvider : DataAnnotationsModelMetadataProvider
    {
        protected override ModelMetadata CreateMetadata(IEnumerable<Attribute> attributes, Type containerType, Func<object> modelAccessor, Type modelType, string propertyName)
        {
            var att = attributes.ToList();
            var retVal = base.CreateMetadata(att, containerType, modelAccessor, modelType, propertyName);

            if (IsTransformRequired(retVal, att))
                retVal.DisplayName = retVal.PropertyName.Humanize(LetterCasing.Title);

            return retVal;
        }

        /// <summary>
        /// Display is written in full below because a bare DisplayAttribute here would resolve to
        /// the empty class of that name in this namespace.
        /// </summary>
        private static bool IsTransformRequired(ModelMetadata modelMetadata, IList<Attribute> propertyAttributes)
        {
            // No property name exists, so we can't humanize
            if (String.IsNullOrEmpty(modelMetadata.PropertyName))
                return false;

            // A DisplayName attribute exists, so we shouldn't humanize
            if (propertyAttributes.OfType<DisplayNameAttribute>().Any())
                return false;

            // A Display attribute exists, so we shouldn't humanize
            if (propertyAttributes.OfType<System.ComponentModel.DataAnnotations.DisplayAttribute>().Any())
                return false;

            return true;
        }
    }
}
