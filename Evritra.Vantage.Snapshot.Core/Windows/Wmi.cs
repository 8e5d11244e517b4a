/*
 * Runs WQL SELECT queries against one WMI class in one namespace and returns each result object as
 * a dictionary from property name to value. The query text is built from the requested property
 * names, the class name and an optional raw condition. Failures go to ErrorHandler, which logs
 * them, and any rows read before a failure are still returned.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Evritra.VantageService.Utilities;

namespace Evritra.Vantage.Snapshot.Core.Windows
{
    public class Wmi : IWmi
    {
        private const string _baseQuery = @"SELECT {0} FROM {1}{2}";
        private const string _where = @" WHERE {0}";
        private const string _comma = @",";
        private readonly string _wmiScope;


        // WHERE table name to perform query on
        private readonly string _table;

        public Wmi(string table, WmiScope wmiScope = WmiScope.Default)
        {
            _table = table;
            _wmiScope = wmiScope.GetStringValue();
        }

        /// <summary>
        /// With retry, an empty result is queried again up to three more times, four queries in
        /// all, stopping at the first non-empty result. The logged count belongs to the previous
        /// attempt and is always zero. Passing null as the second argument picks the string
        /// overload, not this one.
        /// </summary>
        public List<Dictionary<string, Object>> Query(string[] properties, bool retry = false)
        {
            var result = Query(properties, null);
            if (retry)
            {
                for (int i = 1; i <= 3 && result.Count == 0; i++, result = Query(properties, null))
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Debug, "Try: " + i);
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Debug, "Table List Count: " + result.Count); 
                }
            }
            return result;
        }

        public List<Dictionary<string, Object>> Query(string[] properties, string conditions)
        {
            var objData = new List<Dictionary<string, Object>>();

            // For {"Version"} on Win32_OperatingSystem this gives "SELECT Version FROM
            // Win32_OperatingSystem"; conditions are inserted verbatim after WHERE.
            string queryProps = properties == null ? "*" : string.Join(_comma, properties);
            string where = string.IsNullOrEmpty(conditions) ? string.Empty : string.Format(_where, conditions);
            string queryString = string.Format(_baseQuery, queryProps, _table, where);

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(_wmiScope, queryString))
                {
                    foreach (ManagementObject wmiObj in searcher.Get())
                    {
                        var dataProps = new Dictionary<string, Object>();
                        // With null properties, every property on the object is copied. Otherwise
                        // only the requested names are read, and a name the class lacks throws,
                        // ending the query through the catch below.
                        if (properties == null)
                        {
                            foreach (PropertyData propData in wmiObj.Properties)
                            {
                                string prop = propData.Name;
                                dataProps[prop] = wmiObj[prop];
                            }
                        }
                        else
                        {
                            foreach (string prop in properties)
                            {
                                dataProps[prop] = wmiObj[prop];
                            }
                        }
                        objData.Add(dataProps);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
            }

            return objData;
        }
    }
}
