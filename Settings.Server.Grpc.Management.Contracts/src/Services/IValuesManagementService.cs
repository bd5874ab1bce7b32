/*
 * Code-first gRPC contract, used through protobuf-net.Grpc, with one unary call that updates a
 * value and returns an UpdateValueResponse.
 */
using ProtoBuf.Grpc.Configuration;
using System.Threading.Tasks;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.Server.Grpc.Management.Contracts.Services;

[Service]
public interface IValuesManagementService
{
    Task<UpdateValueResponse> UpdateValueAsync(UpdateValueRequest request);
}
