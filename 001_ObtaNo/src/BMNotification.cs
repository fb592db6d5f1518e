/*
 * Relays notification requests through the messenger service. Show lazily creates the single
 * BMNotification, which registers itself with BMMessengerService and subscribes to its
 * InternalMessage event. Show raises BMInternalMessage with id "msg", and the popup opens only
 * when that id reaches HandleInternalMessage.
 */
using System.Net.Sockets;
using ObtaNo.Devices;
using ObtaNo.Util;
using ObtaNo.Util.Logging;
using ObtaNo.IO;
using ObtaNo;
using UnityEngine;

public class BMNotification : BMInternalMessenger
{
    protected static BMNotification instance;
    public event BMInternalMessageEvent BMInternalMessage;

    protected BMNotification()
    {
        BMMessengerService ums = BMMessengerService.getInstance();
        ums.AddMessenger(this);
        ums.InternalMessage += new BMInternalMessageEvent(HandleInternalMessage);
    }

    public static void Show(string msg)
    {
        Show(msg, BMNotificationType.INFO);
    }

    public static void Show(string msg, BMNotificationType type)
    {
        if (instance == null)
        {
            instance = new BMNotification();
        }
        instance.SendMessage(msg, type);
    }

    protected void SendMessage(string msg, BMNotificationType type)
    {
        // With no subscriber attached, the message is dropped.
        if (BMInternalMessage != null)
            BMInternalMessage(this, "msg", msg, type);
    }

    public void HandleInternalMessage(BMInternalMessenger sender, string messageId, params object[] parameters)
    {
        switch (messageId)
        {
            case "msg":
                BMPopupNotification.Show(parameters[0] as string, (BMNotificationType)parameters[1]);
                break;
        }
    }
}
