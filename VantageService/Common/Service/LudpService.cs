/*
 * Sends telemetry events and writes local log messages through one shared instance. Send posts a
 * task record unchanged. SendLog serializes an exception's message and stack trace to JSON,
 * encrypts the JSON with RSAHelper against an embedded public key, and posts the Base64 result.
 * Info writes to the local logger and reports any failure of that write through SendLog. Each
 * method catches its own exceptions, so callers never receive them.
 */
using System;
using System.Reflection;
using Common.Model;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.TelemetryClient;
using Newtonsoft.Json;
using Utils;

namespace Common.Service
{
    public class LudpService
    {
        /// <summary>
        /// Marked volatile so that the unlocked first check in Instance sees a fully constructed
        /// object.
        /// </summary>
        private static volatile LudpService Singleton;
        private static readonly object SingleLocker = new object();

        public static LudpService Instance()
        {
            if (Singleton == null)
            {
                // The second null check inside the lock stops two racing threads from each
                // creating an instance.
                lock (SingleLocker)
                {
                    if (Singleton == null)
                        Singleton = new LudpService();
                }
            }
            return Singleton;
        }

        /// <summary>
        /// 埋点
        /// </summary>
        public void Send(TaskAction taskAction)
        {
            try
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var eventLogger = new TelemetryLogger("BrariRo", version, "YOUR_TELEMETRY_APP_ID");
                eventLogger.LogEvent("TaskAction", taskAction);
            }
            catch (Exception ex)
            {
                // A telemetry failure is only written to the local error log and is not rethrown,
                // so sending can never break the caller.
                LogUtil.Logger.Error("ludp send ex=" + ex.Message);
            }
        }

        /// <summary>
        /// 大数据日志
        /// </summary>
        public void SendLog(Exception exception)
        {
            try
            {
                string key = "<RSAKeyValue><Modulus>tfmY/EMBQodJI1/x/4ys68xfFaCSI6djcUpeQJxTx1ePb0ae1VbInEVcddPHKnl48EAj2XWyKuhU5k50jjZLdLCkvXTvVpgw8rH0K73Qck0A9Iqgb/v1oVQtgg3kDzB/3/e/4SKMu5jNi2HVcXzOBsnHBZf+NoFO/BnjlI5IM10=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                // Only the message and the stack trace are filled in here, so the other TaskAction
                // fields serialize as null.
                var message = JsonConvert.SerializeObject(new TaskLogAction() { TaskMessage = exception.Message, StackTrace = exception.StackTrace });
                string encryptedMessage = RSAHelper.SubRSAEncrypt(key, message);

                var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var eventLogger = new TelemetryLogger("BrariRo", version, "YOUR_TELEMETRY_APP_ID");
                eventLogger.LogEvent("TaskLogAction", encryptedMessage);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ludp send ex=" + ex.Message);
            }
        }
        /// <summary>
        /// 本地日志
        /// </summary>
        public void Info(string message)
        {
            try
            {
                LogUtil.Logger.Info("message=" + message);
            }
            catch (Exception ex)
            {
                // SendLog catches its own failures, so an error here cannot loop back into Info.
                SendLog(ex);
            }
        }
    }
}
