/*
 * The host's part of the main scene: creates the GameObjects the scene holds, sets the Inspector
 * fields it sets, points the shop API and the asset-bundle URL at the given host, runs the first
 * frame and shows the scan view.
 */
using AssetBundles;
using RalviTra.IxneRia.UI;
using RalviTra.Library.Net;
using TMPro;
using UnityEngine;

public static class MainScene
{
    public static void Load(string host)
    {
        var manager = new GameObject("EpisodeManager").AddComponent<EpisodeManager>();
        manager.API.Protocol = Protocol.Http;
        manager.API.HostName = host + "/api/v1";
        AssetBundleManager.SetSourceAssetBundleURL("http://" + host + "/files/");

        new GameObject("UIManager").AddComponent<UIManager>();
        var scanner = new GameObject("QRCodeDecodeController").AddComponent<QRCodeDecodeController>();
        var music = new GameObject("ThemeMusic").AddComponent<ThemeMusic>();

        Engine.SetSerializedField(AddView<UIScanQRView>(), "_qrScanner", scanner);
        Engine.SetSerializedField(AddView<UITransitionView>(), "_themeMusic", music);
        Engine.SetSerializedField(AddView<UIPopupView>(), "_messageText", new GameObject("Message").AddComponent<TextMeshProUGUI>());
        AddView<UILoadingScreen>();
        AddView<UIWrongCodeView>();
        AddView<UICodeChoiceView>();
        AddView<UICorrectCodeView>();

        Engine.RunFrame();
        UIManager.Instance.ShowView<UIScanQRView>();
    }

    private static T AddView<T>() where T : UIView
    {
        var view = new GameObject(typeof(T).Name);
        view.AddComponent<Animator>();
        return view.AddComponent<T>();
    }
}
