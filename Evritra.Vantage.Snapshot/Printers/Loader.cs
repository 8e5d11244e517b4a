using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using System.Collections.Generic;
using System.Linq;
using static Evritra.Vantage.Snapshot.SnapshotInfo;

namespace Evritra.Vantage.Snapshot.Printers
{
    /// <summary>
    /// Loads and parses printer information.
    /// </summary>
    internal class Loader : ILoader
    {
        /// <summary>
        /// The printer name from Wmi.
        /// </summary>
        public const string PrinterName = "Name";

        /// <summary>
        /// The printer model from Wmi.
        /// </summary>
        public const string PrinterModel = "Model";

        /// <summary>
        /// The printer path from Wmi.
        /// </summary>
        public const string PrinterPath = "Path";

        /// <summary>
        /// The printer device id from Wmi.
        /// </summary>
        public const string PrinterDeviceId = "DeviceId";

        /// <summary>
        /// The printer default type from Wmi.
        /// </summary>
        public const string PrinterDefaultPrinter = "IsDefault";

        /// <summary>
        /// The type name for printers.
        /// </summary>
        public const string SnapshotPrinterTypeName = "SystemInfoPrinter";

        /// <summary>
        /// The snapshot device propterty printer name.
        /// </summary>
        public const string SnapshotPrinterName = "SnapshotName";

        /// <summary>
        /// The snapshot device propterty printer model.
        /// </summary>
        public const string SnapshotPrinterModel = "SystemInfoPrinterModel";

        /// <summary>
        /// The snapshot device propterty printer path.
        /// </summary>
        public const string SnapshotPrinterPath = "SystemInfoPrinterPath";

        /// <summary>
        /// The snapshot device propterty printer default.
        /// </summary>
        public const string SnapshotPrinterDefaultPrinter = "SystemInfoPrinterDefaultPrinter";

        private readonly IPrinters _printers;

        /// <summary>
        /// Initializes a new instance of the <see cref="Loader"/> class.
        /// </summary>
        public Loader()
        {
            _printers = new Printers();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Loader"/> class.
        /// </summary>
        /// <param name="printers">The system printer.</param>
        public Loader(IPrinters printers)
        {
            _printers = printers;
        }

        /// <inheritdoc />
        public SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> snapshotPrinters, bool forBaseline)
        {
            var rc = SnapshotInfoReturnCode.SUCCESS;
            var hasValidData = true;

            if (snapshotPrinters == null)
            {
                return SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                var wmiPrinters = _printers.Get();
                SnapshotDeviceInfo snapshotDevice = null;

                snapshotPrinters.ForEach(v => v.ClearCurrentValues());

                foreach (var wmiPrinter in wmiPrinters)
                {
                    try
                    {
                        snapshotDevice = snapshotPrinters.FirstOrDefault(d => IsSamePrinter(d, wmiPrinter));

                        if (snapshotDevice != null)
                        {
                            snapshotDevice.ClearCurrentValues();
                        }
                        else
                        {
                            snapshotDevice = new SnapshotDeviceInfo()
                            {
                                DeviceTypeName = SnapshotPrinterTypeName,
                                DeviceId = wmiPrinter[PrinterDeviceId],
                            };

                            snapshotPrinters.Add(snapshotDevice);
                        }

                        PopulateProperties(snapshotDevice, wmiPrinter, forBaseline);
                    }
                    catch (System.Exception e)
                    {
                        ErrorHandler.GetInstance().Handle(e);

                        hasValidData = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);

                hasValidData = false;
            }

            if (!hasValidData)
            {
                rc = SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            else if (snapshotPrinters == null || snapshotPrinters.Count == 0)
            {
                rc = SnapshotInfoReturnCode.INVALID_DATA;
            }

            return rc;
        }

        private bool IsSamePrinter(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDevice)
        {
            var idsAreEqual = StringHelper.Equals(snapshotDevice.DeviceId, wmiDevice[PrinterDeviceId]);
            var typesAreEqual = StringHelper.Equals(SnapshotPrinterTypeName, snapshotDevice.DeviceTypeName);
            return idsAreEqual && typesAreEqual;
        }

        private void PopulateProperties(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDevice, bool forBaseline)
        {
            snapshotDevice.SetPropertyValue(SnapshotPrinterName, wmiDevice[PrinterName], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotPrinterModel, wmiDevice[PrinterModel], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotPrinterPath, wmiDevice[PrinterPath], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotPrinterDefaultPrinter, wmiDevice[PrinterDefaultPrinter], forBaseline);
        }
    }
}
