/*
 * Holds one snapshot device's properties, each pairing a baseline value with a current value, plus
 * nested sub-devices. Properties are found by exact, case-sensitive name, and the first match
 * wins. Setting a value adds the property when it is missing, so the list grows from both baseline
 * and current reads. ClearCurrentValues resets the current side through the whole sub-device tree
 * and keeps every baseline.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot
{
    /// <summary>
    /// A device of a snapshot module: each property with its value in the baseline and its current value, and the sub-devices.
    /// </summary>
    public class SnapshotDeviceInfo
    {
        public string DeviceId { get; set; }

        public string DeviceTypeName { get; set; }

        public List<SnapshotPropertyInfo> Properties { get; set; } = new List<SnapshotPropertyInfo>();

        public List<SnapshotDeviceInfo> SubDevices { get; set; } = new List<SnapshotDeviceInfo>();

        public void ClearCurrentValues()
        {
            Properties.ForEach(p => p.CurrentValue = null);
            // The recursion reaches every descendant, however deep.
            SubDevices.ForEach(d => d.ClearCurrentValues());
        }

        /// <summary>
        /// Sets the property's base value (isBaseValue) or current value, adding the property if the device lacks it.
        /// </summary>
        public void SetPropertyValue(string name, string value, bool isBaseValue)
        {
            var property = GetPropertyByName(name);
            if (property == null)
            {
                property = new SnapshotPropertyInfo { PropertyName = name };
                Properties.Add(property);
            }

            if (isBaseValue)
            {
                property.BaseValue = value;
            }
            else
            {
                property.CurrentValue = value;
            }
        }

        public SnapshotPropertyInfo GetPropertyByName(string name)
        {
            return Properties.FirstOrDefault(p => p.PropertyName == name);
        }

        public string GetPropertyValueByName(string name, bool isBaseValue)
        {
            var property = GetPropertyByName(name);
            // Gives null both for an absent property and for an unset value, so callers cannot
            // tell the two apart.
            return isBaseValue ? property?.BaseValue : property?.CurrentValue;
        }

        public void SetPropertyBaseValueWithValidation(string name, SnapshotPropertyInfo property)
        {
            // A null source property, or a null or empty baseline, is skipped. An existing base
            // value is therefore never overwritten with nothing.
            if (!string.IsNullOrEmpty(property?.BaseValue))
            {
                SetPropertyValue(name, property.BaseValue, true);
            }
        }
    }

    public class SnapshotPropertyInfo
    {
        public string PropertyName { get; set; }

        public string BaseValue { get; set; }

        public string CurrentValue { get; set; }
    }
}
