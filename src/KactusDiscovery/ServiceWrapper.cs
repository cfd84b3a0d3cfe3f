using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using System.Runtime.Serialization;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel of the contract T to the application server: net.tcp on the host
    /// pStServidor and the port pStPuerto, with the contract's name as the path.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            // The contract requires a session, which the net.tcp binding carries.
            NetTcpBinding LvarBinding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress LvarDireccion = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name);
            ChannelFactory<T> LvarFabrica = new ChannelFactory<T>(LvarBinding, LvarDireccion);
            TiposConocidos.Aplicar(LvarFabrica.Endpoint.Contract);
            this.channel = LvarFabrica.CreateChannel();
        }

        public T Channel
        {
            get { return this.channel; }
        }
    }

    /// <summary>
    /// Mono's WCF leaves the operations' ServiceKnownType types out of the serializers of
    /// synchronous operations, so an object[] sent or returned as object fails there. This
    /// serializer behaviour hands them in; under .NET Framework it changes nothing.
    /// </summary>
    public class TiposConocidos : DataContractSerializerOperationBehavior
    {
        private OperationDescription g_operacion;

        private TiposConocidos(OperationDescription pOperacion)
            : base(pOperacion)
        {
            this.g_operacion = pOperacion;
        }

        /// <summary>
        /// Puts this behaviour in place of each operation's DataContractSerializerOperationBehavior.
        /// </summary>
        public static void Aplicar(ContractDescription pContrato)
        {
            foreach (OperationDescription LvarOperacion in pContrato.Operations)
            {
                LvarOperacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                LvarOperacion.Behaviors.Add(new TiposConocidos(LvarOperacion));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(g_operacion.KnownTypes).ToList());
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(g_operacion.KnownTypes).ToList());
        }
    }
}
