namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

/// <param name="Existed">
/// <see langword="true"/>は、既存のコレクションを流用しました。<br/>
/// <see langword="false"/>の場合は、新規に取り込みました。
/// </param>
public record ImportCollectionIfNeededResponse(bool Existed, string DesignCollectionUUID)
{ }
