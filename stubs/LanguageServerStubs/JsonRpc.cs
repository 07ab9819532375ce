// Stand-in for the NuGet package CXuesong.JsonRpc.Standard (namespaces JsonRpc.Standard, .Contracts, .Server),
// which the registry here does not serve: only the members the language server calls, written from its calls.
// It reads and writes Content-Length framed JSON-RPC 2.0 messages on a pair of streams and dispatches them to
// JsonRpcService subclasses; Newtonsoft.Json does the JSON.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JsonRpc.Standard.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonRpc.Standard
{
    /// <summary>
    /// A request id: a number or a string.
    /// </summary>
    [JsonConverter(typeof(MessageIdConverter))]
    public readonly struct MessageId : IEquatable<MessageId>
    {
        public MessageId(object value) => Value = value is int i ? (long) i : value;

        public object Value { get; }

        public bool Equals(MessageId other) => Equals(Value, other.Value);
        public override bool Equals(object obj) => obj is MessageId other && Equals(other);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public override string ToString() => Value?.ToString() ?? "";

        private class MessageIdConverter : JsonConverter<MessageId>
        {
            public override void WriteJson(JsonWriter writer, MessageId value, JsonSerializer serializer) =>
                writer.WriteValue(value.Value);

            public override MessageId ReadJson(JsonReader reader, Type objectType, MessageId existingValue,
                bool hasExistingValue, JsonSerializer serializer) => new MessageId(reader.Value);
        }
    }
}

namespace JsonRpc.Standard.Contracts
{
    /// <summary>
    /// Exposes a method of a JsonRpcService: under the given name, or its own name in camel case.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class JsonRpcMethodAttribute : Attribute
    {
        public JsonRpcMethodAttribute(string methodName = null) => MethodName = methodName;

        public string MethodName { get; }
        public bool IsNotification { get; set; }
        public bool AllowExtensionData { get; set; }
    }

    /// <summary>
    /// Puts a prefix before the names of all methods of a service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class JsonRpcScopeAttribute : Attribute
    {
        public string MethodPrefix { get; set; }
    }
}

namespace JsonRpc.Standard.Server
{
    public class Request
    {
        public string Method { get; set; }
        public MessageId? Id { get; set; }
        public JToken Parameters { get; set; }
    }

    public interface IFeatureCollection
    {
        T Get<T>();
        void Set<T>(T feature);
    }

    public class FeatureCollection : IFeatureCollection
    {
        private readonly ConcurrentDictionary<Type, object> _features = new ConcurrentDictionary<Type, object>();

        public T Get<T>() => _features.TryGetValue(typeof(T), out var feature) ? (T) feature : default;
        public void Set<T>(T feature) => _features[typeof(T)] = feature;
    }

    public interface IRequestCancellationFeature
    {
        /// <summary>
        /// Cancels the running request with this id; an unknown or finished id is ignored.
        /// </summary>
        void TryCancel(MessageId id);
    }

    public class RequestContext
    {
        public RequestContext(Request request, IFeatureCollection features, CancellationToken cancellationToken)
        {
            Request = request;
            Features = features;
            CancellationToken = cancellationToken;
        }

        public Request Request { get; }
        public IFeatureCollection Features { get; }
        public CancellationToken CancellationToken { get; }
    }

    /// <summary>
    /// The base of the classes whose methods answer requests; a new instance serves each message.
    /// </summary>
    public class JsonRpcService
    {
        public RequestContext RequestContext { get; internal set; }
    }

    /// <summary>
    /// Serves JsonRpcService subclasses on a pair of streams, one message at a time, until the input ends or
    /// the token given to RunAsync is cancelled.
    /// </summary>
    public class JsonRpcStreamHost : IRequestCancellationFeature
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        });

        private readonly Stream _input;
        private readonly Stream _output;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private readonly Dictionary<string, (Type Service, MethodInfo Method)> _methods =
            new Dictionary<string, (Type, MethodInfo)>();
        private readonly ConcurrentDictionary<MessageId, CancellationTokenSource> _running =
            new ConcurrentDictionary<MessageId, CancellationTokenSource>();

        public JsonRpcStreamHost(Stream input, Stream output)
        {
            _input = input;
            _output = output;
            Features.Set<IRequestCancellationFeature>(this);
        }

        public IFeatureCollection Features { get; } = new FeatureCollection();

        /// <summary>
        /// Registers every JsonRpcService subclass of the assembly.
        /// </summary>
        public void RegisterServices(Assembly assembly)
        {
            foreach (var service in assembly.GetTypes().Where(x => typeof(JsonRpcService).IsAssignableFrom(x) && !x.IsAbstract))
            {
                var prefix = service.GetCustomAttribute<JsonRpcScopeAttribute>()?.MethodPrefix ?? "";
                foreach (var method in service.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    var attribute = method.GetCustomAttribute<JsonRpcMethodAttribute>();
                    if (attribute == null)
                        continue;
                    var name = attribute.MethodName ?? char.ToLowerInvariant(method.Name[0]) + method.Name.Substring(1);
                    _methods[prefix + name] = (service, method);
                }
            }
        }

        public void TryCancel(MessageId id)
        {
            if (_running.TryGetValue(id, out var source))
                source.Cancel();
        }

        public async Task RunAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var message = await ReadMessageAsync(cancellationToken);
                if (message == null)
                    return;
                await HandleAsync(message);
            }
        }

        public Task SendNotificationAsync(string method, object parameters)
        {
            return WriteMessageAsync(new JObject
            {
                ["jsonrpc"] = "2.0",
                ["method"] = method,
                ["params"] = parameters == null ? null : JToken.FromObject(parameters, Serializer)
            });
        }

        private async Task HandleAsync(JObject message)
        {
            var request = new Request
            {
                Method = (string) message["method"],
                Id = message.TryGetValue("id", out var id) ? id.ToObject<MessageId>() : (MessageId?) null,
                Parameters = message["params"]
            };
            if (request.Method == null)
                return; // A response to a request of ours; the server sends none that want one.

            if (!_methods.TryGetValue(request.Method, out var target))
            {
                if (request.Id != null)
                    await RespondAsync(request.Id.Value, null, -32601, $"Method not found: {request.Method}");
                return;
            }

            using var source = new CancellationTokenSource();
            if (request.Id != null)
                _running[request.Id.Value] = source;
            try
            {
                var service = (JsonRpcService) Activator.CreateInstance(target.Service);
                service.RequestContext = new RequestContext(request, Features, source.Token);
                var arguments = target.Method.GetParameters()
                    .Select(x => BindParameter(x, request.Parameters, source.Token)).ToArray();
                var result = target.Method.Invoke(service, arguments);
                if (result is Task task)
                {
                    await task;
                    result = task.GetType().IsGenericType ? task.GetType().GetProperty("Result")!.GetValue(task) : null;
                }

                if (request.Id != null)
                    await RespondAsync(request.Id.Value, result, 0, null);
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException {InnerException: { } inner} ? inner : e;
                if (request.Id != null)
                    await RespondAsync(request.Id.Value, null,
                        error is OperationCanceledException ? -32800 : -32603, error.Message);
            }
            finally
            {
                if (request.Id != null)
                    _running.TryRemove(request.Id.Value, out _);
            }
        }

        private static object BindParameter(ParameterInfo parameter, JToken parameters, CancellationToken token)
        {
            if (parameter.ParameterType == typeof(CancellationToken))
                return token;
            var value = (parameters as JObject)?.GetValue(parameter.Name, StringComparison.OrdinalIgnoreCase);
            if (value != null && value.Type != JTokenType.Null)
                return value.ToObject(parameter.ParameterType, Serializer);
            if (parameter.HasDefaultValue)
                return parameter.DefaultValue;
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }

        private Task RespondAsync(MessageId id, object result, int errorCode, string errorMessage)
        {
            var response = new JObject {["jsonrpc"] = "2.0", ["id"] = JToken.FromObject(id, Serializer)};
            if (errorMessage == null)
                response["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, Serializer);
            else
                response["error"] = new JObject {["code"] = errorCode, ["message"] = errorMessage};
            return WriteMessageAsync(response);
        }

        private async Task WriteMessageAsync(JObject message)
        {
            var content = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            var header = Encoding.ASCII.GetBytes($"Content-Length: {content.Length}\r\n\r\n");
            await _writeLock.WaitAsync();
            try
            {
                await _output.WriteAsync(header);
                await _output.WriteAsync(content);
                await _output.FlushAsync();
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>
        /// Reads the header lines up to the empty one, then as many bytes as Content-Length says. Null at the
        /// end of the input.
        /// </summary>
        private async Task<JObject> ReadMessageAsync(CancellationToken cancellationToken)
        {
            var length = -1;
            while (true)
            {
                var line = await ReadHeaderLineAsync(cancellationToken);
                if (line == null)
                    return null;
                if (line.Length == 0)
                {
                    if (length >= 0)
                        break;
                    continue;
                }
                var separator = line.IndexOf(':');
                if (separator > 0 && line.Substring(0, separator).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(line.Substring(separator + 1).Trim());
            }

            var buffer = new byte[length];
            var read = 0;
            while (read < length)
            {
                var count = await _input.ReadAsync(buffer.AsMemory(read, length - read), cancellationToken);
                if (count == 0)
                    return null;
                read += count;
            }
            return JObject.Parse(Encoding.UTF8.GetString(buffer));
        }

        private async Task<string> ReadHeaderLineAsync(CancellationToken cancellationToken)
        {
            var line = new StringBuilder();
            var single = new byte[1];
            while (true)
            {
                if (await _input.ReadAsync(single, cancellationToken) == 0)
                    return null;
                if (single[0] == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append((char) single[0]);
            }
        }
    }
}
