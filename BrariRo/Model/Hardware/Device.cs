/*
 * Models the hardware diagnostic data as a tree. SysDiagData holds Modules, each Module holds
 * Devices, and each Device holds two Test lists, QTests and ETests. DeviceMap keeps devices by key
 * next to the tree and is not serialized. The Clone methods copy deeply, so a copy shares no list
 * or dictionary with its source, while ShadowCopy copies a module without its devices.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrariRo.Model.Hardware
{
    public class Device
    {
        public Device()
        {
            Attributes = new Dictionary<string, string>();
            QTests = new List<Test>();
            ETests = new List<Test>();
            // Result starts at -1 instead of 0, so a result that was never set can be told apart
            // from a result of 0.
            Result = -1;
        }

        public string ID { get; set; }
        public string DisplayName { get; set; }
        public Dictionary<string, string> Attributes { get; set; }
        public List<Test> QTests { get; set; }
        public List<Test> ETests { get; set; }
        public int Result { get; set; }
        public string ResultCode { get; set; }
        public int TimeElepsed { get; set; }

        /// <summary>
        /// MemberwiseClone copies the scalar and string members. The collections are then replaced
        /// so the clone's lists and dictionary are independent of the source. For example, adding a
        /// test to the clone leaves the original's QTests count unchanged.
        /// </summary>
        public object Clone()
        {
            var device = (Device)MemberwiseClone();
            // The new dictionary copies every key and value pair. The string values are shared,
            // which is harmless because strings are immutable.
            device.Attributes = new Dictionary<string, string>(Attributes);
            device.QTests = new List<Test>();
            foreach (var qtest in QTests)
            {
                device.QTests.Add((Test)qtest.Clone());
            }
            device.ETests = new List<Test>();
            foreach (var etest in ETests)
            {
                device.ETests.Add((Test)etest.Clone());
            }
            return device;
        }
    }

    public class Module
    {
        public Module()
        {
            Devices = new List<Device>();
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public List<Device> Devices { get; set; }
        public string DisplayName { get; set; }
        public bool Inited { get; set; }
        /// <summary>
        /// In JSON this member is named "Type" rather than DiagType.
        /// </summary>
        [JsonProperty("Type")]
        public int DiagType { get; set; }

        /// <summary>
        /// Keeps the module's ID, names, Inited flag and type, but starts with an empty Devices
        /// list. Callers can then add devices one at a time.
        /// </summary>
        public Module ShadowCopy()
        {
            var copy = (Module)MemberwiseClone();
            copy.Devices = new List<Device>();
            return copy;
        }

        public object Clone()
        {
            var copy = (Module)MemberwiseClone();
            copy.Devices = new List<Device>();
            foreach (var dev in Devices)
            {
                // Each device is cloned deeply, which in turn clones its tests.
                copy.Devices.Add((Device)dev.Clone());
            }
            return copy;
        }
    }

    public class SysDiagData
    {
        public SysDiagData()
        {
            Modules = new List<Module>();
            DeviceMap = new Dictionary<string, Device>();
        }

        public Model.Comm.ExceptionEnum Exception
        {
            get;
            set;
        }

        public bool IsRunning
        {
            get;
            set;
        }

        public bool IsX86
        {
            get;
            set;
        }

        public bool IsWin10
        {
            get;
            set;
        }

        public int OverallProgress
        {
            get;
            set;
        }

        public bool Complete
        {
            get;
            set;
        }

        public Model.Comm.ProgressStatus RunProgress
        {
            get;
            set;
        }

        public List<Module> Modules
        {
            get;
            set;
        }

        /// <summary>
        /// DeviceMap is left out of JSON. Nothing in this class keeps it in step with the devices
        /// inside Modules.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, Device> DeviceMap
        {
            get;
            set;
        }

        public bool IsCanceled
        {
            get;
            set;
        }

        public bool Inited
        {
            get;
            set;
        }

        public string FinalResultCode
        {
            get;
            set;
        }

        public string MTM
        {
            get;
            set;
        }

        public string SN
        {
            get;
            set;
        }

        public string TestDate
        {
            get;
            set;
        }
    }

    public class Test
    {
        public Test()
        {
            // Progress and Result both start at -1 to mark that they have not been set yet.
            Progress = -1;
            Result = -1;
        }

        public string Name { get; set; }
        public string ShortName { get; set; }
        public string ID { get; set; }
        public string GroupId { get; set; }
        /// <summary>
        /// TestType is kept only in memory and never serialized.
        /// </summary>
        [JsonIgnore]
        public string TestType { get; set; }
        public int Progress { get; set; }
        public int Result { get; set; }
        public int TimeElepsed { get; set; }

        /// <summary>
        /// A shallow copy is enough here because Test holds only strings and ints.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
