/*
 * Turns an underscore-separated SKU into name/value pairs; null or blank input gives an empty
 * dictionary.
 */
using System.Collections.Generic;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    internal static class SkuParser
    {
        public static Dictionary<string, string> ParseFromSku(string sku)
        {
            var propertyValueDictionary = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(sku))
            {
                sku = "MNFCT" + "_" + sku;
                var skuSeparator = new[] { '_' };
                var skuArray = sku.Split(skuSeparator);
                // Pairs start at the SKU's second segment, so its first segment is skipped and an
                // odd last segment is dropped: "X_a_1_b_2_c" splits to MNFCT, X, a, 1, b, 2, c and
                // yields a=1, b=2. Pairs with a blank name or value are skipped, and a repeated
                // name keeps its last value.
                for (int i = 2; i < skuArray.Length; i++)
                {
                    if (skuArray.Length >= i + 2)
                    {
                        string propertyName = skuArray[i++];
                        string propertyValue = skuArray[i];
                        if (!string.IsNullOrEmpty(propertyName.Trim()) &&
                            !string.IsNullOrEmpty(propertyValue.Trim()))
                        {
                            propertyValueDictionary[propertyName] = propertyValue;
                        }
                    }
                }
            }

            return propertyValueDictionary;
        }
    }
}
