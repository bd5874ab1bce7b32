/*
 * Code-first gRPC contract, used through protobuf-net.Grpc, with one unary call that generates a
 * migration from a request.
 */
using ProtoBuf.Grpc.Configuration;
using System.Threading.Tasks;
using Settings.Server.Grpc.Management.Contracts.Models;

namespace Settings.Server.Grpc.Management.Contracts.Services;

[Service]
public interface IMigrationsService
{
    Task<GenerateMigrationResponse> GenerateMigrationAsync(GenerateMigrationRequest request);
}
