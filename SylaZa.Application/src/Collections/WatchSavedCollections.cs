using SylaZa.Contracts.Collections;
using Jalronor.Sdk.Application.Queries;

namespace SylaZa.Application.Collections;
/// <summary>
/// Хранит описание запроса времени исполнения наблюдения коллекции списка 
/// проектов на клиентской машине.  
/// </summary>
public sealed record WatchSavedCollections : IStreamQuery<SavedCollectionsChanged>;
