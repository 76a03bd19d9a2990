#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace GrpcRepostoreSourcesFetcher {
  public static class RepostoreSourcesFetcherService
  {
    static readonly string __ServiceName = "v1.RepostoreSourcesFetcherService";

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest> __Marshaller_v1_GetSourcesForScanRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse> __Marshaller_v1_GetSourcesForScanResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse.Parser));

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest, global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse> __Method_GetSourcesForScan = new grpc::Method<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest, global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSourcesForScan",
        __Marshaller_v1_GetSourcesForScanRequest,
        __Marshaller_v1_GetSourcesForScanResponse);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest, global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse> __Method_GetSCABinariesForScan = new grpc::Method<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest, global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSCABinariesForScan",
        __Marshaller_v1_GetSourcesForScanRequest,
        __Marshaller_v1_GetSourcesForScanResponse);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::GrpcRepostoreSourcesFetcher.RepostoreSourcesFetcherReflection.Descriptor.Services[0]; }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    /// <summary>Client for RepostoreSourcesFetcherService</summary>
    public class RepostoreSourcesFetcherServiceClient : grpc::ClientBase<RepostoreSourcesFetcherServiceClient>
    {
      /// <summary>Creates a new client for RepostoreSourcesFetcherService</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public RepostoreSourcesFetcherServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for RepostoreSourcesFetcherService that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public RepostoreSourcesFetcherServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected RepostoreSourcesFetcherServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected RepostoreSourcesFetcherServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse GetSourcesForScan(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSourcesForScan(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse GetSourcesForScan(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetSourcesForScan, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse> GetSourcesForScanAsync(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSourcesForScanAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse> GetSourcesForScanAsync(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetSourcesForScan, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse GetSCABinariesForScan(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSCABinariesForScan(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse GetSCABinariesForScan(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetSCABinariesForScan, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse> GetSCABinariesForScanAsync(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetSCABinariesForScanAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::GrpcRepostoreSourcesFetcher.GetSourcesForScanResponse> GetSCABinariesForScanAsync(global::GrpcRepostoreSourcesFetcher.GetSourcesForScanRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetSCABinariesForScan, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected override RepostoreSourcesFetcherServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new RepostoreSourcesFetcherServiceClient(configuration);
      }
    }
  }
}
#endregion
