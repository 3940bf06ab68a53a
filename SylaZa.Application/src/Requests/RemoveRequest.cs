/*
 * Command naming a collection and request, answered with a TreeChangeAnswer.
 */
using Jalronor.Sdk.Application.Commands;
namespace SylaZa.Application.Requests;
public sealed record RemoveRequest(Guid CollectionId,Guid RequestId):ICommand<SylaZa.Contracts.Requests.TreeChangeAnswer>;
