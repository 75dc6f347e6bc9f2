/*
 * Turns native device callbacks into calls on the managed callback interfaces for one
 * GarsanixHandle. The constructor wraps each handler in a delegate kept in a readonly field, and
 * DeviceConnectionDetails gives native code function pointers to these delegates, so the listener
 * must stay referenced while connected. Parameter updates become ParameterBlob or ParameterInt
 * objects depending on the blob length, go to the parameter callback, and are logged at Info with
 * optional Debug detail. Heartbeat and disconnect calls are forwarded and skipped when their
 * callback is null. The connected callback is invoked without a check.
 */
using log4net;
using Almevio.NET.Logging;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Almevio.NET
{
    internal class DeviceListener : IDisposable
    {
        private readonly OnParamDelegate _onParamDelegate;
        private readonly OnHeartbeatDelegate _onHeartbeatDelegate;
        private readonly OnDisconnectDelegate _onDisconnect;
        private readonly OnCompletionDelegate _onConnected;
        private readonly int _garsanixHandle;
        private readonly IModelInterfaceLookup _interfaceLookup;
        private readonly IParameterCallback _parameterCallback;
        private readonly IHeartbeatCallback _heartbeatCallback;
        private readonly ICompletionCallback _connectedCallback;

        private static readonly ILog log = LogManager.GetLogger(typeof(DeviceListener));

        internal OnParamDelegate OnParam => _onParamDelegate;
        internal OnHeartbeatDelegate OnHeartbeat => _onHeartbeatDelegate;
        internal OnDisconnectDelegate OnDisconnect => _onDisconnect;
        internal OnCompletionDelegate OnConnected => _onConnected;

        internal delegate void OnParamDelegate(ref AlmevioNative.DataResults dataResults);
        internal delegate void OnHeartbeatDelegate();
        internal delegate void OnDisconnectDelegate();
        internal delegate void OnCompletionDelegate(bool success);

        public DeviceListener(int garsanixHandle, IModelInterfaceLookup interfaceLookup, IParameterCallback parameterCallback, IDisconnectCallback disconnectCallback, IHeartbeatCallback heartbeatCallback, ICompletionCallback connectedCallback)
        {
            _onParamDelegate = (ref AlmevioNative.DataResults x) => OnParamCb(ref x);
            _onHeartbeatDelegate = () => OnHeartbeatCb();
            // The disconnect callback is captured only by this lambda; a null one is skipped.
            _onDisconnect = () => disconnectCallback?.Disconnected();
            // There is no null check, so a null connectedCallback throws when native code calls
            // OnConnected.
            _onConnected = (success) => connectedCallback.Complete(success);
            _parameterCallback = parameterCallback;
            _heartbeatCallback = heartbeatCallback;
            _garsanixHandle = garsanixHandle;
            _interfaceLookup = interfaceLookup;
            _connectedCallback = connectedCallback;
        }

        private void AddDebugLogging(ref AlmevioNative.DataResults dataResults)
        {
            // Returns before any lookup or reflection when Debug is off, so Info-only logging does
            // no extra work.
            if (!log.IsDebugEnabled)
                return;
            // Null when no lookup was supplied, which leads to the not-found branch below.
            MethodInfo methodInfo = _interfaceLookup?.Lookup(dataResults.destinationDevice.objectNumber, dataResults.method.index, dataResults.method.layer);
            string methodStr = string.Empty;
            if (methodInfo != null)
            {
                methodStr = $"Object: {dataResults.destinationDevice.objectNumber} Method: {dataResults.method.index} Layer: {dataResults.method.layer} ParamType: {methodInfo.StrMethodDataTypeName} MethodName: {methodInfo.StrObjectMethodName}";
            }
            else
            {
                log.Debug($"Didn't find object in database with Object: {dataResults.destinationDevice.objectNumber} Method: {dataResults.method.index} Layer: {dataResults.method.layer}");
            }
            string dataResultsStr = LogFormat.GetStructAsString(dataResults);

            // Blank parts are dropped; for example, with no method info only the struct dump is
            // logged.
            string logMsg = string.Join(Environment.NewLine, new[] { methodStr, dataResultsStr }.Where(x => !string.IsNullOrWhiteSpace(x)));
            log.Debug(logMsg);
        }

        private void OnParamCb(ref AlmevioNative.DataResults dataResults)
        {
            // lBlobLength picks the kind: a length of 12 copies 12 bytes into a ParameterBlob,
            // while 0 or less sends param as a ParameterInt.
            if (dataResults.lBlobLength > 0)
            {
                // A blob
                int dataLength = dataResults.lBlobLength;
                var managedData = new byte[dataLength];
                // The callback receives its own managed copy of the bytes, not the native pointer.
                Marshal.Copy(dataResults.pBlobData, managedData, 0, dataLength);
                _parameterCallback?.OnParam(
                    new ParameterBlob()
                    {
                        objectNum = dataResults.destinationDevice.objectNumber,
                        method = dataResults.method.index,
                        layer = dataResults.method.layer,
                        dataType = dataResults.method.dataType,
                        blobData = managedData
                    }
                );
                // The log line reads the same native bytes again, this time as ANSI text.
                var blobAsStr = Marshal.PtrToStringAnsi(dataResults.pBlobData, dataResults.lBlobLength);
                var blobargs = $"Param update {dataResults.method} {blobAsStr}";
                log.Info(blobargs);
                AddDebugLogging(ref dataResults);
            }
            else
            {
                _parameterCallback?.OnParam(
                    new ParameterInt()
                    {
                        objectNum = dataResults.destinationDevice.objectNumber,
                        method = dataResults.method.index,
                        layer = dataResults.method.layer,
                        dataType = dataResults.method.dataType,
                        value = dataResults.param
                    }
                );
                var args = $"Param update {dataResults.method} {dataResults.param}";
                log.Info(args);
                AddDebugLogging(ref dataResults);
            }
        }

        private void OnHeartbeatCb()
        {
            _heartbeatCallback?.OnHearbeat();
        }

        private void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DeviceListener()
        {
            Dispose(false);
        }
    }
}
