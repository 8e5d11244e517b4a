/*
 * Maps rule operator names to functions that a JSON logic processor looks up and calls with the
 * operator's raw argument tokens and the current data object. Most operators resolve their
 * arguments through processor.Evaluate first, so nested rules are worked out before any comparison
 * is made. The context operators read detectors or value lists from the data object by name and
 * mostly return false when those are absent. EnhancedValueOp builds a new rule as JSON text and
 * sends it back through the processor. Registry.Key queries the registry directly instead. Every
 * lookup goes through one static dictionary, and AddOperator can change it.
 */
using Evritra.VantageService.Utilities.Jsonlogic.Model.VersionUtil;
using Evritra.VantageService.Utilities.Jsonlogic.Model.WMI;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.StringUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Evritra.VantageService.Utilities.Jsonlogic
{
    /// <summary>
    /// Several names are aliases for one function, such as "!" and "not". The comparison entries
    /// differ only in the set of CompareTo results they accept: "&gt;=" accepts 0 or 1, and "&lt;="
    /// accepts -1 or 0. "!=" and "none" negate the whole result of "==" and "some".
    /// </summary>
    public static class LogicOperators
    {
        // operator name => operator implementation function
        private static Dictionary<string, Func<IJsonLogicProcessor, JToken[], object, object>> _operatorFuncs = new Dictionary<string, Func<IJsonLogicProcessor, JToken[], object, object>>
        {
            // Core boolean operators

            { "and", (processor, args, data) => AndOperate(processor, args, data) },
            { "or", (processor, args, data) => OrOperate(processor, args, data) },
            { "!", (processor, args, data) => NotOperate(processor, args, data) },
            { "not", (processor, args, data) => NotOperate(processor, args, data) },

            // Equality comparison operators

            { "==", (processor, args, data) => CompareOperator(processor, args, new[] { 0 }, data) },
            { "!=", (processor, args, data) => !CompareOperator(processor, args, new[] { 0 }, data) },
            { ">", (processor, args, data) => CompareOperator(processor, args, new[] { 1 }, data) },
            { "<", (processor, args, data) => CompareOperator(processor, args, new[] { -1 }, data) },
            { ">=", (processor, args, data) => CompareOperator(processor, args, new[] { 0, 1 }, data) },
            { "<=", (processor, args, data) => CompareOperator(processor, args, new[] { -1, 0 }, data) },

            // Collection operators
            { "all", (processor, args, data) => AllOperator(processor, args, data) },
            { "some", (processor, args, data) => SomeOperator(processor, args, data) },
            { "none", (processor, args, data) => !SomeOperator(processor, args, data) },

            // String operators

            { "in", (processor, args, data) => InOperator(processor, args, data) },
            { "match", (processor, args, data) => MatchOperator(processor, args, data) },

            // Data operators
            { "var", (processor, args, data) => VarOperator(processor, args, data) },

            // Context expanded operators
            { "InstalledAppsAll", (processor, args, data) => InstalledAppsAllOp(processor, args, data)},
            { "InstalledApps.All", (processor, args, data) => InstalledAppsAllOp(processor, args, data)},
            { "InstalledAppsAny", (processor, args, data) => InstalledAppsAnyOp(processor, args, data)},
            { "InstalledApps.Any", (processor, args, data) => InstalledAppsAnyOp(processor, args, data)},
            { "InstalledAppVersion", (processor, args, data) => InstalledAppVersionOp(processor, args, data) },
            { "InstalledApp.Version", (processor, args, data) => EnhancedValueOp("InstalledAppVersion", processor, args, data) },
            { "CustomTags.All", (processor, args, data) => EnhancedAllOp("CustomTags", processor, args, data) },
            { "CustomTags.Any", (processor, args, data) => EnhancedAnyOp("CustomTags", processor, args, data) },
            { "UpeTags.All", (processor, args, data) => EnhancedAllOp("UpeTags", processor, args, data) },
            { "UpeTags.Any", (processor, args, data) => EnhancedAnyOp("UpeTags", processor, args, data) },
            { "DeviceTags.All", (processor, args, data) => EnhancedAllOp("DeviceTags", processor, args, data) },
            { "DeviceTags.Any", (processor, args, data) => EnhancedAnyOp("DeviceTags", processor, args, data) },
            { "DeviceTags.Value", (processor, args, data) => EnhancedValueOp("DeviceTags", processor, args, data) },
            { "DeviceTag.Value", (processor, args, data) => EnhancedValueOp("DeviceTags", processor, args, data) },
            { "Families.Any", (processor, args, data) => EnhancedAnyOp("Family", processor, args, data) },
            { "Families.Contain", (processor, args, data) => EnhancedAnyOp("Family", processor, args, data) },
            { "EnclosureTypes.Any", (processor, args, data) => EnhancedAnyOp("Enclosure", processor, args, data) },
            { "Brands.Any", (processor, args, data) => EnhancedAnyOp("Brand", processor, args, data) },
            { "SubBrands.Any", (processor, args, data) => EnhancedAnyOp("SubBrand", processor, args, data) },
            { "GEOs.Any", (processor, args, data) => EnhancedAnyOp("Region", processor, args, data) },
            { "Languages.Any", (processor, args, data) => EnhancedAnyOp("Locale", processor, args, data) },
            { "OEMs.Any", (processor, args, data) => EnhancedAnyOp("Manufacturer", processor, args, data) },
            { "Segments.Any", (processor, args, data) => EnhancedAnyOp("Segment", processor, args, data) },
            { "SmbRoles.Any", (processor, args, data) => EnhancedAnyOp("SmbRole", processor, args, data) },
            { "ProcessorArchitectures.Any", (processor, args, data) => EnhancedAnyOp("ProcessorArchitecture", processor, args, data) },
            { "MTM.Any", (processor, args, data) => EnhancedAnyOp("Mtm", processor, args, data) },
            { "OperationSystems.Any", (processor, args, data) => EnhancedAnyOp("OS", processor, args, data) },
            { "OperationSystem.Version", (processor, args, data) => EnhancedValueOp("OsVersion", processor, args, data) },
            { "PnP.Device", (processor, args, data) => PnpDeviceOp(processor, args, data) },
            { "WMI.Property", (processor, args, data) => WmiPropertyOp(processor, args, data) },
            { "Processors.Any", (processor, args, data) => ProcessorAnyOp(processor, args, data) },
            { "Registry.Key", (processor, args, data) => RegistryKeyOp(processor, args, data) }
        };

        /// <summary>
        /// Writing through the indexer adds a new name or silently replaces an existing one,
        /// including built-in operators. The dictionary is static, so the change applies to every
        /// later GetOperator call.
        /// </summary>
        public static void AddOperator(string op, Func<IJsonLogicProcessor, JToken[], object, object> func)
        {
            _operatorFuncs[op] = func;
        }

        /// <summary>
        /// Names match exactly, using the dictionary's default comparer. An unknown name returns
        /// null instead of throwing, so callers must check for it.
        /// </summary>
        internal static Func<IJsonLogicProcessor, JToken[], object, object> GetOperator(string opName)
        {
            if (_operatorFuncs.TryGetValue(opName, out Func<IJsonLogicProcessor, JToken[], object, object> result))
            {
                return result;
            }

            return null;
        }

        #region String operators

        // in
        private static bool InOperator(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Both sides are evaluated before their types are checked. When both are strings, the
            // test is a substring check: "ell" in "Hello" is true.
            object subset = processor.Evaluate(args[0], data);
            object fullset = processor.Evaluate(args[1], data);

            if (subset is string && fullset is string)
            {
                return fullset.ToString().Contains(subset.ToString());
            }

            // Otherwise each side is treated as a sequence, and every item of the subset must
            // equal some item of the full set. [1,2] in [1,2,3] is true. An empty subset is always
            // true.
            IEnumerable<object> allNewObjects = subset.MakeEnumerable();

            IEnumerable<object> allExistObjects = fullset.MakeEnumerable();

            return allNewObjects.All(subItem =>
            {
                return allExistObjects.Any((item) => object.Equals(item, subItem));
            });
        }

        // match
        private static bool MatchOperator(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // The source is converted with ToString for matching. The second argument may be one
            // pattern or a list of patterns.
            object source = processor.Evaluate(args[0], data);
            var patterns = processor.Evaluate(args[1], data);

            // Any pattern that matches is enough. Patterns that are not strings count as no match.
            // Each pattern is built as a new Regex that ignores case. For example, source
            // "ThinkPad X1" with patterns ["^think","yoga"] gives true.
            return patterns.MakeEnumerable().Any((regex) =>
            {
                if (regex is string str)
                {
                    var regexObj = new Regex(str, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    return regexObj.IsMatch(source.ToString());
                }

                return false;
            });
        }
        #endregion

        #region Collection operators

        // all::逻辑与，当参数列表为空或者查找的队列属性不存在时，返回 false；
        //
        //    例如：{"all" : [ error message # 'the enumerable to check', error message #'the truth filter' ]} 
        //    error message # 'This operator is a test of each value in the array against another JsonLogic rule. 
        //                                       It is similar to the filter operator in many ways. 
        //                                       This operator returns true if and only if every member of the array 
        //                                       returns truthy when the logic is applied to it.'
        private static bool AllOperator(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // The first argument is evaluated against the current data. The filter in args[1] is
            // then evaluated with each item as its data, so a "var" inside the filter reads fields
            // of the item.
            IEnumerable<object> collection = processor.Evaluate(args[0], data).MakeEnumerable();

            // Materializing the sequence once lets the emptiness check and the All pass use the
            // same items without enumerating the source twice.
            var objects = collection as object[] ?? collection.ToArray();
            if (!objects.Any())
            {
                return false;
            }

            return objects.All(item => processor.Evaluate(args[1], item).IsTruthy());
        }

        // [any]是linq的some的非关键词操作方式，当参数列表为空或者查找的队列属性不存在时，返回 false；
        //      
        //      解释 any ===> 定义上是任何数，定义结果只要其中有任何一个成立，条件也就成立
        //      
        //      例如：{"any" : [ error message # 'the enumerable to check', error message #'the truth filter' ]} 
        //      error message # 'This operator is a test of each value in the array against another JsonLogic 
        //                                          rule. It is similar to the filter operator in many ways. 
        //                                          This operator returns true if and only if at least one member 
        //                                          of the array returns truthy when the logic is applied to it.'
        private static bool SomeOperator(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Stops at the first truthy item, and an empty collection gives false. The "none"
            // entry negates this result, so "none" on an empty collection is true.
            var collection = processor.Evaluate(args[0], data).MakeEnumerable();
            return collection.Any(item => processor.Evaluate(args[1], item).IsTruthy());
        }

        #endregion

        #region Data operators

        // var
        private static object VarOperator(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // {"var":[]} returns the whole current data object.
            if (args.Length == 0)
            {
                return data;
            }

            // The name is itself evaluated, so a nested rule can compute which field to read.
            object target = processor.Evaluate(args.First(), data);

            try
            {
                // A null data object, or a missing value, falls through to the optional second
                // argument. For example, {"var":["Brand","none"]} gives "none" when Brand is not
                // found.
                object result = data?.GetValueByName(target.ToString()) ?? null;
                return result ?? (args.Length == 2 ? processor.Evaluate(args.Last(), data) : null);
            }
            catch (Exception)
            {
                // Any failure during the lookup is handled the same way as a missing value.
                return args.Length == 2 ? processor.Evaluate(args.Last(), data) : null;
            }
        }

        #endregion

        #region Equality comparison operators

        // compare (==,!=,>,<,>=,<=)
        private static bool CompareOperator(IJsonLogicProcessor processor, JToken[] args, int[] compareResult, /* Optional */object data)
        {
            // Compares each adjacent pair of arguments in a chain, like a <= b <= c. Every pair's
            // CompareTo result must be in the accepted set. For "<=" with [1,2,2], the pairs give
            // -1 and then 0, so the result is true. A single argument always gives true.
            bool isFirst = true;
            object lastTarget = null;

            foreach (JToken item in args)
            {
                if (isFirst)
                {
                    lastTarget = processor.Evaluate(item, data);
                    isFirst = false;
                }
                else
                {
                    object newTarget = processor.Evaluate(item, data);

                    // Each value is evaluated only once and then carried forward as the left side
                    // of the next pair.
                    var ret = lastTarget.CompareTo(newTarget);
                    if (!compareResult.Contains(ret))
                    {
                        return false;
                    }

                    lastTarget = newTarget;
                }
            }

            return true;
        }

        #endregion

        #region BOOLEAN OPERATORS

        // 与操作
        private static bool AndOperate(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Stops at the first falsy argument and returns a bool, not the argument's value. With
            // no arguments the result is true.
            foreach (JToken item in args)
            {
                if (!processor.Evaluate(item, data).IsTruthy())
                {
                    return false;
                }
            }

            return true;
        }

        // 或操作
        private static bool OrOperate(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Stops at the first truthy argument. With no arguments the result is false.
            foreach (JToken item in args)
            {
                if (processor.Evaluate(item, data).IsTruthy())
                {
                    return true;
                }
            }

            return false;
        }

        // 非操作
        private static bool NotOperate(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Only the first argument is used, and at least one argument is required.
            object ret = processor.Evaluate(args.First(), data);

            return !ret.IsTruthy();
        }

        #endregion

        // InstalledAppsAll
        //判断传入的ID是否完全满足
        private static bool InstalledAppsAllOp(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Without a detector in the data, the result is false. Each argument is evaluated and
            // converted with ToString to give an app id. An app counts as installed when its
            // detected version is a non-empty string.
            IAppVersionDetector versionDetector = (data.GetValueByName("AppVersionDetector")) as IAppVersionDetector;
            if (versionDetector == null)
            {
                return false;
            }
            Object[] vars = args.Select(item => processor.Evaluate(item, data)).ToArray();
            // With a detector present and no arguments, All over an empty set gives true.
            return vars.All(appid => !string.IsNullOrEmpty(versionDetector.DetectVersion(appid.ToString())));
        }
        // InstalledAppsAny
        //判断传入的ID是否部分满足
        private static bool InstalledAppsAnyOp(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Same lookup as InstalledAppsAllOp, but only one installed app is needed. No
            // arguments gives false.
            IAppVersionDetector versionDetector = (data.GetValueByName("AppVersionDetector")) as IAppVersionDetector;
            if (versionDetector == null)
            {
                return false; ;
            }
            Object[] vars = args.Select(item => processor.Evaluate(item, data)).ToArray();
            return vars.Any(appid => !string.IsNullOrEmpty(versionDetector.DetectVersion(appid.ToString())));
        }

        // InstalledAppVersion
        //返回对应的版本号
        private static string InstalledAppVersionOp(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Without a detector, the result is an empty string. Otherwise the result is whatever
            // the detector returns for the first argument's id.
            IAppVersionDetector versionDetector = (data.GetValueByName("AppVersionDetector")) as IAppVersionDetector;
            if (versionDetector == null)
            {
                return string.Empty;
            }
            String appId = processor.Evaluate(args[0], data).ToString();
            return versionDetector.DetectVersion(appId);
        }

        #region 支持不泛型的
        /// <summary>
        /// The first argument must be an object with "operator", "key" and "value" fields, and the
        /// result is a new rule for the processor. Take property DeviceTags with
        /// {"operator":"==","key":"Color","value":"Red"}. It becomes
        /// {"==":[{"var":"DeviceTags.Color"},"Red"]}.
        /// </summary>
        private static object EnhancedValueOp(string property, IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            if (args.Length < 1)
            {
                return null;
            }

            string operatorName = args[0].Value<string>("operator");
            string key = args[0].Value<string>("key");
            string value = args[0].Value<string>("value");
            string argStr;
            if (property.Equals("InstalledAppVersion"))
            {
                // This branch calls the InstalledAppVersion operator with the key as the app id
                // instead of reading a variable.
                argStr = "{`" + operatorName + "`:[{`InstalledAppVersion`:`" + key + "`}, `" + value + "`]}";
            }
            else if (property.Equals("OsVersion"))
            {
                // The OS version is only tested when the key names Windows, ignoring case. Any
                // other key gives false without evaluating anything.
                if (!key.Equals("Windows", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                argStr = "{`" + operatorName + "`:[{`var`:`" + property + "`}, `" + value + "`]}";
            }
            else
            {
                argStr = "{`" + operatorName + "`:[{`var`:`" + property + "." + key + "`}, `" + value + "`]}";
            }
            // Backticks are written in place of double quotes while the text is built, then
            // swapped back before parsing. DateParseHandling.None keeps date-like values as plain
            // strings.
            return processor.Evaluate(JsonConvert.DeserializeObject<JToken>(argStr.Replace('`', '"'), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }), data);
        }

        private static object EnhancedContainsOp(string property, IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Two strings are compared as a case-insensitive substring test. Otherwise, every
            // requested item must compare equal (CompareTo of 0) to some item in the named data
            // property.
            object fromEnumer = (data.GetValueByName(property));
            object toEnumer = processor.Evaluate(args[0], data);

            if (fromEnumer is string && toEnumer is string)
            {
                return ((string)fromEnumer).Contains((string)toEnumer, StringComparison.InvariantCultureIgnoreCase);
            }

            var allNewObjects = toEnumer.MakeEnumerable();

            var allExistObjects = fromEnumer.MakeEnumerable();

            var ret = allNewObjects.All(subItem =>
            {
                return allExistObjects.Any((item) =>
                {
                    var compareRet = item.CompareTo(subItem);
                    return (compareRet == 0);
                });
            });

            return ret;
        }

        private static object EnhancedAnyOp(string property, IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // The named data property is read as a list, and every argument is evaluated. The
            // result is true if any argument compares equal to any listed value. With Brand
            // ["X","Y"] and arguments ["Y"], the result is true. No arguments gives false.
            var fromEnumer = data.GetValueByName(property).MakeEnumerable();
            var properties = fromEnumer.ToList();

            var requiredValues = new List<object>();
            foreach (JToken item in args)
            {
                requiredValues.Add(processor.Evaluate(item, data));
            }

            var ret = requiredValues.Any((item) =>
            {
                return properties.Any((prop) =>
                {
                    var compareRet = prop.CompareTo(item);
                    return (compareRet == 0);
                });
            });

            return ret;
        }

        private static object EnhancedAllOp(string property, IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Same comparison as EnhancedAnyOp, but every argument must match some listed value.
            // No arguments gives true.
            var fromEnumer = data.GetValueByName(property).MakeEnumerable();
            var properties = fromEnumer.ToList();

            var requiredValues = new List<object>();
            foreach (JToken item in args)
            {
                requiredValues.Add(processor.Evaluate(item, data));
            }

            var ret = requiredValues.All((item) =>
            {
                return properties.Any((prop) =>
                {
                    var compareRet = prop.CompareTo(item);
                    return (compareRet == 0);
                });
            });

            return ret;
        }




        #endregion

        private static bool PnpDeviceOp(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Without a detector, the result is false. The first argument must be an object with
            // Name, Path and Value fields, which are read as-is and not evaluated.
            if (!(data.GetValueByName("PnpDeviceDetector") is IPnpDeviceDetector detector))
            {
                return false;
            }
            string name = args[0].Value<string>("Name");
            string path = args[0].Value<string>("Path");
            string requiredValue = args[0].Value<string>("Value");


            // A null result means the device was not found, which gives false.
            var ret = detector.DetectPnpDevice(name, path);
            if (ret == null)
            {
                return false;
            }

            // "*" accepts the device whatever value it has.
            if (requiredValue == "*")
            {
                return true;
            }

            // Value holds alternatives separated by '|', and each one is a case-insensitive
            // substring test. For example, "intel|amd" against "AMD Radeon" gives true.
            var values = requiredValue.Split('|');
            return values.Any(v => ret.Contains(v, StringComparison.InvariantCultureIgnoreCase));

        }

        private static bool WmiPropertyOp(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // Uses the same Name/Path/Value argument shape and "*" and '|' rules as PnP.Device,
            // applied to the WMI property the detector returns.
            if (!(data.GetValueByName("WmiPropertyDetector") is IWmiPropertyDetector detector))
            {
                return false;
            }
            string name = args[0].Value<string>("Name");
            string path = args[0].Value<string>("Path");
            string requiredValue = args[0].Value<string>("Value");
            var ret = detector.DetectWmiProperty(name, path);
            if (ret == null)
            {
                return false;
            }

            if (requiredValue == "*")
            {
                return true;
            }

            var values = requiredValue.Split('|');
            return values.Any(v => ret.Contains(v, StringComparison.InvariantCultureIgnoreCase));
        }

        private static bool ProcessorAnyOp(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {
            // The data's Processor value and every evaluated argument must be strings, because
            // they are cast directly. The result is true if any argument is a case-insensitive
            // substring of the processor text.
            string targetProperty = (string)(data.GetValueByName("Processor"));
            List<string> requiredValues = new List<string>();
            foreach (JToken item in args)
            {
                requiredValues.Add((string)processor.Evaluate(item, data));
            }

            return requiredValues.Any(item => targetProperty.Contains(item, StringComparison.OrdinalIgnoreCase));
        }

        private static bool RegistryKeyOp(IJsonLogicProcessor processor, JToken[] args, /* Optional */object data)
        {

            // Reads the registry directly through RegistryHelper instead of a detector taken from
            // the data. The argument uses the same Name/Path/Value object shape as the other
            // context operators.
            string valueName = args[0].Value<string>("Name");
            string path = args[0].Value<string>("Path");
            string requiredValue = args[0].Value<string>("Value");

            // Only one normalization applies. Doubled backslashes collapse to single ones;
            // otherwise forward slashes become backslashes, so "HKLM/Software/X" becomes
            // "HKLM\Software\X".
            if (path.Contains("\\\\"))
            {
                path = path.Replace("\\\\", "\\");
            }
            else if (path.Contains("/"))
            {
                path = path.Replace("/", "\\");
            }

            RegistryHelper reg = new RegistryHelper();

            // A value name of "*" only asks whether the key can be queried at all, without looking
            // at any value.
            if (valueName == "*")
            {
                return reg.QueryAll(path, true) != null;
            }

            // A missing value gives false.
            string watchedValue = reg.QueryValue(path, valueName, true);
            if (watchedValue == null)
            {
                return false;
            }

            if (requiredValue == "*")
            {
                return true;
            }
            var values = requiredValue.Split('|');

            // Unlike the PnP and WMI checks, each '|' alternative must equal the whole value,
            // ignoring case, not just appear inside it.
            return values.Any(v => v.Equals(watchedValue, StringComparison.OrdinalIgnoreCase));

        }

    }
}
