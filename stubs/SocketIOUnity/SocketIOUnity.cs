// Stand-in for the SocketIOUnity plug-in: the real Socket.IO client (NuGet SocketIOClient 3.0.6)
// under the plug-in's name, and the plug-in's Newtonsoft.Json serializer for it.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SocketIOClient;
using SocketIOClient.JsonSerializer;

public class SocketIOUnity : SocketIO
{
    public SocketIOUnity(Uri uri, SocketIOOptions options) : base(uri, options) { }
}

namespace SocketIOClient.Newtonsoft.Json
{
    public class NewtonsoftJsonSerializer : IJsonSerializer
    {
        public JsonSerializeResult Serialize(object[] data) =>
            new JsonSerializeResult { Json = JsonConvert.SerializeObject(data), Bytes = new List<byte[]>() };

        public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public T Deserialize<T>(string json, IList<byte[]> incomingBytes) => JsonConvert.DeserializeObject<T>(json);
    }
}
