/*
 * Batches method-call records into one buffer and sends them as a single Photon RPC payload, then
 * splits a received payload back into calls. Each record holds the method name, the parameter
 * count and then each parameter as length-prefixed BinaryFormatter bytes. On the receiving side a
 * binder restricts which types may be deserialized. After a send, the buffer is emptied.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
    public class RPCStream
    {
        /// <summary>
        /// Holds the records queued since the last dispatch; writer appends to it.
        /// </summary>
        MemoryStream dataStream;
        BinaryWriter writer;
        public RPCStream()
    {
            dataStream = new MemoryStream();
            writer = new BinaryWriter(dataStream);
        }

        public static byte[] SerializeToBytes<T>(T item)
    {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
        {
                if (typeof(T) == typeof(Vector3) || typeof(T) == typeof(Quaternion))
            {
                    // Only logs; serialization is still attempted.
                    Debug.LogError("You can't serialize Vector3 and Quaternion");
                }
                bf.Serialize(ms, item);
                ms.Seek(0, SeekOrigin.Begin);
                return ms.ToArray();
            }
        }

    private sealed class RpcTypeBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Allows primitives, string, decimal, DateTime, arrays of these at any depth, and
            // non-generic types from this assembly; anything else throws SerializationException.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            Type check = type;
            while (check != null && check.IsArray)
                check = check.GetElementType();
            if (check == null || !(check.IsPrimitive || check == typeof(string) || check == typeof(decimal) || check == typeof(DateTime)
                || (check.Assembly == typeof(RPCStream).Assembly && !check.IsGenericType)))
                throw new SerializationException("Type not allowed: " + typeName);
            return type;
        }
    }

    public static object DeserializeFromBytes(byte[] bytes)
    {
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new RpcTypeBinder();
        using (MemoryStream ms = new MemoryStream(bytes))
        {
            return bf.Deserialize(ms);
        }
    }
    public struct SingleRPC
    {
        public string method;
        public object[] parameters;
        public void Save(BinaryWriter writer)
        {
            // The record layout is a length-prefixed method string, an Int32 count, then an Int32
            // length and the bytes for each parameter.
            writer.Write(method);
            writer.Write(parameters.Length);
            foreach (var p in parameters)
            {
                var dat = SerializeToBytes(p);
                writer.Write(dat.Length);
                writer.Write(dat);
            }
        }
        public void Load(BinaryReader reader)
        {
            method = reader.ReadString();
            var Pcount = reader.ReadInt32();
            parameters = new object[Pcount];
            for (int i = 0; i < Pcount; i++)
            {
                var dataSize = reader.ReadInt32();
                // Each parameter is read back by its length prefix, so the reader stays aligned
                // with the next one.
                parameters[i] = DeserializeFromBytes(reader.ReadBytes(dataSize));
            }
        }
        public void Dispatch()
        {

        }
    }

    public void RPC(string method, params object[] parameters)
    {
        SingleRPC call = new SingleRPC();
        call.method = method;
        call.parameters = parameters;
        // Calls accumulate in the buffer until Dispatch or ReliableDispatch sends them.
        call.Save(writer);
    }
    public void Dispatch(string rpcName, PhotonView photonView, PhotonTargets targets)
    {
        if (dataStream.Length != 0)
            {
            // GetBuffer can return an array longer than the data, so the real length is sent too.
            // The buffer is reset only after sending.
            photonView.RPC(rpcName, targets, new object[] { dataStream.GetBuffer(), dataStream.Length });
            dataStream.Seek(0, SeekOrigin.Begin);
            dataStream.SetLength(0);
            }
        }

    public void ReliableDispatch(string rpcName, PhotonView photonView, PhotonTargets targets)
    {
        // Only Others is accepted; any other target logs and leaves the buffer untouched.
        if (targets == PhotonTargets.Others)
        {
        if (dataStream.Length != 0)
        {
                EventsHistory.SendReliableRPCToAll(rpcName, photonView, new object[] { dataStream.GetBuffer(), dataStream.Length });
            dataStream.Seek(0, SeekOrigin.Begin);
            dataStream.SetLength(0);
        }
        }
        else
        {
            Debug.LogError("Can't dispatch not to others!" + targets);
        }
    }


    public void HandleIncome(byte[] data, long dataLength, Action<SingleRPC> callback)
    {
        MemoryStream ms = new MemoryStream(data);
        BinaryReader reader = new BinaryReader(ms);
        // Stops at the sent length, ignoring unused capacity at the end of the received array.
        while (ms.Position < dataLength)
        {
            SingleRPC call = new SingleRPC();
            call.Load(reader);
            callback(call);
        }
    }
}
