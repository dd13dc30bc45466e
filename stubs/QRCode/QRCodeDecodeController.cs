/*
 * Stand-in for the camera QR scanner plug-in: there is no camera here, so Scan hands it the text a
 * camera frame would have decoded. While working it raises onQRScanFinished once per scan, until
 * Reset, as the scanner does after a read.
 */
using System;
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour
{
    private bool _working;
    private bool _decoded;

    public event Action<string> onQRScanFinished;

    public void StartWork() { _working = true; }

    public void StopWork() { _working = false; }

    public void Reset() { _decoded = false; }

    /// <summary>Takes the decoded text of a camera frame.</summary>
    public void Scan(string text)
    {
        if (!_working || _decoded)
            return;
        _decoded = true;
        var handler = onQRScanFinished;
        if (handler != null)
            handler(text);
    }
}
