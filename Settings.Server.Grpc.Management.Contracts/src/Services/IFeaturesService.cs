/*
 * Code-first gRPC contract, used through protobuf-net.Grpc, with unary calls to register features
 * in a batch and to read one feature or all of them.
 */
using ProtoBuf.Grpc.Configuration;
using System.Threading.Tasks;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.Server.Grpc.Management.Contracts.Services;

/// <summary>
/// The attribute makes protobuf-net.Grpc expose each method as a gRPC operation.
/// </summary>
[Service]
public interface IFeaturesService
{
    Task<RegisterFeaturesResponse> BatchRegisterAsync(RegisterFeaturesRequest request);

    Task<GetFeatureResponse> GetAsync(GetFeatureRequest request);

    Task<GetFeaturesResponse> GetAllAsync(GetFeaturesRequest request);
}
