/*
 * Builds the memory section of a snapshot inside a caller-owned device list. The first entry is
 * the memory root. Its sub-devices are one entry per physical module plus one page file entry.
 * ISystemMemoryInfo supplies totals, modules and page file values. IPhysicalMemoryDevice selects
 * the existing module entries from the root's SubDevices. The isInitFile flag is passed to every
 * SetPropertyValue call as its baseline argument.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    internal class Loader : ILoader
    {
        public const string MemorySlotDeviceType = "MemoryHeader";
        public const string MemoryDeviceType = "SystemInfoMemory";
        public const string MemoryTotalMemory = "Snapshot_Memory_TotalMemory";
        public const string MemoryManufacturer = "Snapshot_Memory_Manufacturer";
        public const string MemorySerialNumber = "Snapshot_Memory_SerialNumber";
        public const string MemorySlotSize = "Snapshot_Memory_SlotSize";
        public const string MemoryMaxCapacity = "SystemInfoMemoryMaximumSupportedMemory";

        public const string TotalSize = "TotalSize";
        public const string Location = "Location";
        public const string SizePageFiles = "SizePageFiles";
        public const string PageFile = "SystemInfoMemoryPageFile";
        public const string PageFileTotalSize = "SystemInfoMemoryTotalSize";
        public const string PageFileLocation = "SystemInfoMemoryLocation";
        public const string PageFileSize = "SystemInfoMemorySize";

        private readonly IPhysicalMemoryDevice _physicalMemories;
        private readonly ISystemMemoryInfo _systemMemoryInfo;
        private readonly ISystemMemory _systemMemory;
        protected SystemMemoryInfo systemMemoryInfo = new SystemMemoryInfo();

        public Loader()
        {
            _physicalMemories = new PhysicalMemoryDevice();
            _systemMemoryInfo = new SystemMemoryInfo();
            _systemMemory = new SystemMemory();
        }

        public Loader(IPhysicalMemoryDevice physicalMemories, ISystemMemoryInfo systemMemoryInfo, ISystemMemory systemMemory)
        {
            _physicalMemories = physicalMemories;
            _systemMemoryInfo = systemMemoryInfo;
            _systemMemory = systemMemory;
        }

        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> deviceList, bool isInitFile)
        {
            var result = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            var success = true;

            if (deviceList == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }


            // Only the first list entry is treated as the memory root. When the list is empty, a
            // root with an empty SubDevices list is created so that later lookups have a list to
            // search.
            var memoryDevice = deviceList.FirstOrDefault();
            if (memoryDevice == null)
            {
                memoryDevice = new SnapshotDeviceInfo() { SubDevices = new List<SnapshotDeviceInfo>() };
                deviceList.Add(memoryDevice);
            }

            try
            {
                var memoryInfo = _systemMemoryInfo.LoadMemoryInfo();
                // The root's current values are cleared only after LoadMemoryInfo returns. If
                // loading throws, the root keeps its previous values.
                memoryDevice.ClearCurrentValues();
                memoryDevice.DeviceTypeName = MemoryDeviceType;
                memoryDevice.SetPropertyValue(MemoryTotalMemory, StringHelper.FormatBytesToAppropriateUnit(memoryInfo.TotalMachineMemory), isInitFile);
                memoryDevice.SetPropertyValue(MemoryMaxCapacity, StringHelper.FormatBytesToAppropriateUnit(memoryInfo.MaxMemory), isInitFile);
                // Existing module entries are collected and cleared before the new modules are
                // applied. A module that has been removed keeps its entry, but with cleared
                // current values.
                var physicalMemoryDevices = _physicalMemories.GetMemoryPhysicalDevices(memoryDevice, MemorySlotDeviceType);
                if (physicalMemoryDevices.Count > 0)
                {
                    physicalMemoryDevices.ForEach(m => m.ClearCurrentValues());
                }
                foreach (var physicalMemory in memoryInfo.PhysicalMemoriesList)
                {
                    // The slot identity joins the locator and the bank label with no separator.
                    // For example, DIMM 0 and BANK 0 give DIMM 0BANK 0, which must stay stable
                    // between runs for modules to be matched again.
                    var deviceId = physicalMemory.DeviceLocator + physicalMemory.BankLabel;
                    var memoryModule = physicalMemoryDevices.Find(physicalMemoryDevice => physicalMemoryDevice.DeviceId == deviceId);
                    if (memoryModule == null)
                    {
                        memoryModule = new SnapshotDeviceInfo() { DeviceId = deviceId, DeviceTypeName = MemorySlotDeviceType };
                        memoryDevice.SubDevices.Add(memoryModule);
                    }
                    memoryModule.SetPropertyValue(MemoryManufacturer, physicalMemory.Manufacturer, isInitFile);
                    memoryModule.SetPropertyValue(MemorySerialNumber, physicalMemory.SerialNumber, isInitFile);
                    memoryModule.SetPropertyValue(MemorySlotSize, StringHelper.FormatBytesToAppropriateUnit(physicalMemory.Capacity), isInitFile);
                }

                // The page file entry is found by its type name, and one is created the first time
                // with PageFile as both its id and its type.
                var pageFile = memoryDevice.SubDevices.Find(subDevice => subDevice.DeviceTypeName == PageFile);
                if (pageFile == null)
                {
                    pageFile = new SnapshotDeviceInfo() { DeviceId = PageFile, DeviceTypeName = PageFile };
                    memoryDevice.SubDevices.Add(pageFile);
                }
                // The keys TotalSize, Location and SizePageFiles must match the ones PageFileData
                // writes. A missing key throws, and the catch below handles it.
                pageFile.SetPropertyValue(PageFileTotalSize, memoryInfo.PageFiles[TotalSize], isInitFile);
                pageFile.SetPropertyValue(PageFileLocation, memoryInfo.PageFiles[Location], isInitFile);
                pageFile.SetPropertyValue(PageFileSize, memoryInfo.PageFiles[SizePageFiles], isInitFile);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                success = false;
            }

            // Slot entries are counted again after the merge, including module entries kept from
            // earlier runs. Any entry gives SUCCESS, or INVALID_DATA if an exception was caught.
            // No entries at all gives UNABLE_TO_READ.
            var currentCount = _physicalMemories.GetMemoryPhysicalDevices(memoryDevice, MemorySlotDeviceType).Count;
            if (memoryDevice != null && currentCount > 0)
            {
                if (!success)
                {
                    result = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
                }
            }
            else
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            return result;
        }
    }
}
