/*
 * Stand-in for Sync Services' server provider proxy: it hands the agent's calls on to the methods
 * of the same names on the service client it was given, found by reflection since the client may
 * be internal to its assembly.
 */
using System;
using System.Data;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Microsoft.Synchronization.Data
{
    public class ServerSyncProviderProxy : IDisposable
    {
        private readonly object _serviceProxy;

        public ServerSyncProviderProxy(object serviceProxy)
        {
            _serviceProxy = serviceProxy;
        }

        public SyncSchema GetSchema(string[] tableNames, SyncSession syncSession)
        {
            return (SyncSchema)Call("GetSchema", tableNames, syncSession);
        }

        public SyncContext GetChanges(SyncGroupMetadata groupMetadata, SyncSession syncSession)
        {
            return (SyncContext)Call("GetChanges", groupMetadata, syncSession);
        }

        public SyncContext ApplyChanges(SyncGroupMetadata groupMetadata, DataSet dataSet, SyncSession syncSession)
        {
            return (SyncContext)Call("ApplyChanges", groupMetadata, dataSet, syncSession);
        }

        public void Dispose()
        {
            (_serviceProxy as IDisposable)?.Dispose();
        }

        private object Call(string methodName, params object[] arguments)
        {
            MethodInfo method = _serviceProxy.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
            try
            {
                return method.Invoke(_serviceProxy, arguments);
            }
            catch (TargetInvocationException ex)
            {
                // The service's own exception, not the reflection wrapper, reaches the agent.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
