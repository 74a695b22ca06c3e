/*
 * Intercepts method calls on context-bound OperatorBound objects through .NET Remoting. The
 * attribute adds a context property, the property supplies a message sink per object, and the sink
 * wraps each call. When the called method carries exactly one OperatorAttribute, the sink finds
 * the operator, copies the input arguments by pin position, starts an action in the model manager,
 * forwards the call, then gathers the output values and ends the action. Other calls pass straight
 * through to the next sink.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using DravoNia.Utility;

namespace DravoNia.Modeling
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class OperatorBindingAttribute : Attribute, IContextAttribute
    {
        /// <summary>
        /// Returning false makes remoting create a new context for each construction, so
        /// GetPropertiesForNewContext always runs and the binding property is attached.
        /// </summary>
        public bool IsContextOK(Context ctx, IConstructionCallMessage msg)
        {
            return false;
        }

        public void GetPropertiesForNewContext(IConstructionCallMessage msg)
        {
            msg.ContextProperties.Add(new OperatorBindingProperty());
        }
    }


    internal class OperatorBindingProperty : IContextProperty, IContributeObjectSink
    {
        public string Name { get { return "OperatorBinding"; } }

        public void Freeze(Context ctx) { }

        public bool IsNewContextOK(Context ctx) { return true; }

        /// <summary>
        /// An object that is not OperatorBound yields a sink whose obj is null.
        /// </summary>
        public IMessageSink GetObjectSink(MarshalByRefObject obj, IMessageSink next)
        {
            return new OperatorBindingSink(obj as OperatorBound, next);
        }
    }

    [Serializable]
    internal class OperatorBindingSink : IMessageSink
    {
        /// <summary>
        /// Shared between PreProcess and PostProcess for a call: PreProcess sets them and
        /// PostProcess reads them.
        /// </summary>
        private Action action = null;
        private System.Collections.Hashtable operands = null;
        private OperatorBound obj;        // the object being wrapped
        private IMessageSink next;        // the next sink in the chain

        public OperatorBindingSink(OperatorBound obj, IMessageSink next)
        {
            this.obj = obj;
            this.next = next;
        }

        public IMessageSink NextSink { get { return next; } }

        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
        {
            return next.AsyncProcessMessage(msg, replySink);
        }

        private static readonly LogMessenger Msg = new LogMessenger("OperatorBindingSink");

        public IMessage SyncProcessMessage(IMessage msg)
        {
            IMethodCallMessage call = msg as IMethodCallMessage;
            if (call != null && obj.ModelManager != null)
            {
                Object[] attrs = call.MethodBase.GetCustomAttributes(typeof(OperatorAttribute), false);
                // Methods with no OperatorAttribute or with several of them are forwarded without
                // bookkeeping.
                if (attrs.Length == 1 && obj != null)
                {
                    Guid op = ((OperatorAttribute)attrs[0]).ID;
                    PreProcess(op, ref call);
                    IMethodReturnMessage result = null;
                    try
                    {
                        result = next.SyncProcessMessage(msg) as IMethodReturnMessage;
                    }
                    catch
                    {
                        // Clearing operands on an exception means PostProcess skips collecting
                        // outputs and ends the action with null operands. The finally block still
                        // runs it before the exception is rethrown.
                        operands = null;
                        throw;
                    }
                    finally
                    {
                        PostProcess(op, call, ref result);
                    }
                    return result;
                }
            }
            return next.SyncProcessMessage(msg);
        }

        /// <summary>
        /// The manager's registered operator is used first. Otherwise an operator is built from the
        /// object's type for the given ID. If neither is found, no action is begun.
        /// </summary>
        private void PreProcess(Guid id, ref IMethodCallMessage msg)
        {
            IOperator proxy = obj.ModelManager.GetOperator(id);
            if (proxy == null)
            {
                proxy = ProxyOperator.ExtractOp(typeof(RemotingProxyOperator), id, obj.GetType());
                if (proxy == null)  // proxy is null if id not found in manager
                    return;
            }
            // The operands are keyed by OperatorPin, which hashes on operator ID, position and pin
            // type. One extra slot leaves room for a return-value output.
            System.Collections.Hashtable operands =
                new System.Collections.Hashtable(msg.ArgCount + 1);
            foreach (OperatorPin input in proxy.Inputs)
                operands[input] = msg.Args[input.Position];
            this.action = obj.ModelManager.BeginAction(proxy, operands);
            this.operands = operands;
        }

        /// <summary>
        /// Outputs are filled only when the call returned without an exception. EndAction is still
        /// called when a previous action is in place.
        /// </summary>
        private void PostProcess(Guid id, IMethodCallMessage callMsg, ref IMethodReturnMessage retMsg)
        {
           if (action == null)
                return;

            if (operands != null && retMsg.Exception == null)
            {
                foreach (OperatorPin output in action.Op.Outputs)
                {
                    // An output Position of -1 selects the method's return value rather than an
                    // out or ref argument.
                    if (output.Position == -1)      // return value
                        operands[output] = retMsg.ReturnValue;
                    else
                        operands[output] = retMsg.GetArg(output.Position);
                }
            }
            obj.ModelManager.EndAction(action, operands);
        }
    }
}
