using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

/// <summary>
/// Per-command time limits for remote calls; several alias one shared default, so changing
/// DefaultTimeout or DefaultLongestTimeout moves every command that uses it.
/// </summary>
public static class RemoteServiceDefaults
{
    /// <summary>
    /// パフォーマンスの悪い計測で、
    /// どんなに遅くとも成功するような時間です。
    /// </summary>
    public static readonly TimeSpan AutoReleaseTimeOut = TimeSpan.FromMinutes(60);


    /// <summary>
    /// 本来むずかしいので、短く。次の時間より短くする。
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);
    /// <summary>
    /// 1回の通信試行（おおむね3回程度同じ通信が発生する）で、
    /// このタイムアウトを達成しなければなりません。
    /// </summary>
    private static readonly TimeSpan DefaultLongestTimeout = TimeSpan.FromMinutes(50);
    /// <summary>
    /// 株価情報。
    /// </summary>
    public static readonly TimeSpan SendStockDataTimeout = DefaultTimeout;
    /// <summary>
    /// 天気情報。
    /// </summary>
    public static readonly TimeSpan SendWeatherDataTimeout = DefaultTimeout;
    /// <summary>
    /// ニュース。
    /// </summary>
    public static readonly TimeSpan SendNewsDataTimeout = DefaultTimeout;


    /// <summary>
    /// GMT時刻を送信する。 
    /// </summary>
    public static readonly TimeSpan UpdateGMTTimeTimeout = DefaultTimeout;
    /// <summary>
    /// サイネージデバイスのローカル時刻を調整する。
    /// </summary>
    public static readonly TimeSpan UpdateLocalTimeTimeout = DefaultTimeout;
    /// <summary>
    /// サイネージデバイスのローカル時刻を調整する。ずれ修正時刻が取得される。
    /// </summary>
    public static readonly TimeSpan UpdateLocalTimeIfNeededTimeout = DefaultTimeout;

    /// <summary>
    /// Agent: デバイスを再起動させる。
    /// </summary>
    public static readonly TimeSpan RebootHardwareSystemTimeout = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Agent: ソフトウェアを再起動させる。
    /// </summary>
    public static readonly TimeSpan RestartSoftwareTimeout = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Agent: Ping
    /// </summary>
    public static readonly TimeSpan PingDeviceTimeout = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Agent: スクリーンショットを取得する。
    /// </summary>
    public static readonly TimeSpan AquireNewScreenShotTimeout = DefaultTimeout;
    /// <summary>
    /// Agent: サイネージデバイスの右下にIDを表示させる。
    /// </summary>
    public static readonly TimeSpan ShowEliteIdentityOverlayTimeout = DefaultTimeout;
    /// <summary>
    /// Agent: サイネージデバイスの右下のIDを消す。
    /// </summary>
    public static readonly TimeSpan ClearEliteIdentityOverlayTimeout = DefaultTimeout;

    /// <summary>
    /// ローカルデータベースに送信する。
    /// </summary>
    public static readonly TimeSpan UploadCollectionTimeout = DefaultLongestTimeout;
    /// <summary>
    /// ローカルデータベースから受信する。
    /// </summary>
    public static readonly TimeSpan DownloadCollectionTimeout = DefaultLongestTimeout;


    /// <summary>
    /// Sends a zipped archive to a remote service (upload), saves it on the server side and puts it onto the designer (import).
    /// </summary>
    public static readonly TimeSpan ImportCollectionIfNeededTimeout = DefaultLongestTimeout;



    /// <summary>
    /// Instructs a DesignersapiClient to publish a given collection to all devices.
    /// The design collection can be an archive with more than one collection, then
    /// all any designs will be published.<br/>
    /// ---------------------<br/>
    /// Launches an elative.viewer on all devices.
    /// </summary>
    public static readonly TimeSpan PublishDesignCollectionToDevicesTimeout = DefaultLongestTimeout;



    /// <summary>
    /// Instructs a DesignersapiClient to publish a given collection to all devices.
    /// The design collection can be an archive with more than one collection, then
    /// all any designs will be published.<br/>
    /// ---------------------<br/>
    /// Launches an elative.viewer on all devices.
    /// </summary>
    public static readonly TimeSpan PublishDesignCollectionToDevicesAsync2Timeout = DefaultLongestTimeout;



    /// <summary>
    /// client.UpdateDeviceSoftwareFromStream
    /// </summary>
    /// <code>
    /// RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout
    /// </code>
    public static readonly TimeSpan UpdateDeviceSoftwareFromStreamTimeout = DefaultLongestTimeout;


    /// <summary>
    /// These fall back to the same shared values, except the ping limit of one minute and the
    /// five-minute limits for time zone and rotation changes, which may restart work on the device.
    /// </summary>
    public static readonly TimeSpan RefreshDeviceDetailsTimeout = DefaultTimeout;
    /// <summary>
    /// Matches PingDeviceTimeout at one minute, so both ping variants keep the same limit.
    /// </summary>
    public static readonly TimeSpan PingDeviceV2Timeout = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan GetTimeZoneTimeout = DefaultTimeout;
    /// <summary>
    /// Five minutes, matching the hardware reboot limit rather than the 30-second default.
    /// </summary>
    public static readonly TimeSpan SetTimeZoneTimeout = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan SetDeviceRotationTimeout = TimeSpan.FromMinutes(5);
}
