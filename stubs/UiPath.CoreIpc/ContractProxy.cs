// Stand-in IPC library: turns calls on a contract interface into requests on a connection.
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;

namespace UiPath.CoreIpc
{
    internal class ContractProxy : RealProxy
    {
        private static readonly MethodInfo CallMethod = typeof(Connection).GetMethod(nameof(Connection.Call));
        private readonly Func<Connection> _connection;
        private readonly TimeSpan _timeout;

        private ContractProxy(Type contract, Func<Connection> connection, TimeSpan timeout) : base(contract)
        {
            _connection = connection;
            _timeout = timeout;
        }

        public static T Create<T>(Connection connection, TimeSpan timeout) => Create<T>(() => connection, timeout);

        public static T Create<T>(Func<Connection> connection, TimeSpan timeout) =>
            (T)new ContractProxy(typeof(T), connection, timeout).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            var resultType = method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : typeof(object);
            try
            {
                var task = (Task)CallMethod.MakeGenericMethod(resultType).Invoke(_connection(), new object[] { method, call.Args, _timeout });
                return new ReturnMessage(task, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
