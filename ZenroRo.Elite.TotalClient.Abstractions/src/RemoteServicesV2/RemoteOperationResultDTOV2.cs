/*
 * Declares a remote operation result holding a success flag, the elapsed time and an ErrorDTO for
 * any failure, plus an exception type that carries no data.
 */
using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;


/// <param name="Exception">例外<br/>
/// 基本：④Exceptionを見て、どっちも書く。<br/>
/// ②YardWebAppは⑤Eliteチェーンへ例外を中継し、
/// 最終決定（文を書いたり、ExceptionにCodeをつける）は⑤Eliteで行う。<br/>
/// ⑤「Eliteアプリケーション」：特に例外ルールはない。使われない実装。<br/>
/// ④「webアプリケーション」：Exceptionを発生させず、
/// 代わりにこのオブジェクトで通知すること。<br/>
/// ③「Yard.RemoteControlLibrary」：既にYardで使われる。
/// 念のためYardは<see langword="50000"/>番以上のCodeにする。
/// </param>
public record RemoteOperationResultDTOV2(bool Success, TimeSpan Duration, ErrorDTO Exception)
    : IRemoteOperationResultV2
{ }

/// <summary>
/// Only a parameterless constructor exists, so it carries no message or inner exception.
/// </summary>
public class RemoteOperationExceptedResult : Exception
{
    public RemoteOperationExceptedResult()
    { }
}
