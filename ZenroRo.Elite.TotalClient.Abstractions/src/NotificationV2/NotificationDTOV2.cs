/*
 * Holds one notification as an immutable record: an identifier and message that must be set at
 * creation, plus a dismissed flag, time and type. The protected copy constructor copies all five
 * properties, so `with` expressions and derived records can clone it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;

public record NotificationDTOV2
{
    public required NotificationUUID NotificationUUID
    {
        get;
        init;
    }
    /// <summary>
    /// 既読状態か
    /// </summary>
    public bool IsDismissed
    {
        get;
        init;
    }
    /// <summary>
    /// 通知内容
    /// </summary>
    public required string NotificationMessage
    {
        get;
        init;
    }
    /// <summary>
    /// 発生日
    /// </summary>
    public DateTime When
    {
        get;
        init;
    }
    /// <summary>
    /// 種類
    /// </summary>
    public MessageTypes NotificationType
    {
        get;
        init;
    }

    /// <summary>
    /// This attribute lets the copy constructor stand without an object initializer for the
    /// required members, since it fills both from the original.
    /// </summary>
    [SetsRequiredMembers]
    protected NotificationDTOV2(NotificationDTOV2 original) 
    {
        this.NotificationUUID = original.NotificationUUID;
        this.IsDismissed = original.IsDismissed;
        this.NotificationMessage = original.NotificationMessage;
        this.When = original.When;
        this.NotificationType = original.NotificationType;
    }

    /// <summary>
    /// Callers must set NotificationUUID and NotificationMessage in an object initializer, or
    /// compilation fails.
    /// </summary>
    public NotificationDTOV2()
    { }
}
