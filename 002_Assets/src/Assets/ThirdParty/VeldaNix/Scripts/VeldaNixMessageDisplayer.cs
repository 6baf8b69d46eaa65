/*
 * Keeps a bounded rolling list of timestamped messages and draws them in IMGUI as one label pinned
 * to the bottom-left of the screen. Display can be called at any time and also writes each message
 * to the Unity log. DisplayAll uses GUI.skin and GUILayout, so it belongs in OnGUI, and it draws
 * only while display is true.
 */
using System.Collections;
using System;

using UnityEngine;

public class VeldaNixMessageDisplayer {
    public bool display;
    private int maxMessageLine;

    private int fontSize;

    private ArrayList messageLines;

    // 表示用のスタイル
    private GUIStyle style = null;

    public VeldaNixMessageDisplayer(int maxMessageLine, int fontSize)
    {
        this.maxMessageLine = maxMessageLine;
        this.fontSize = fontSize;
        this.messageLines = new ArrayList ();
        this.display = false;
    }

	public void Display(string message)
	{
        // This drops the oldest line once the limit is reached; for example, with a limit of 5 and
        // five lines stored, the first is removed before the sixth is added. A limit of 0 or less
        // makes RemoveAt throw on the empty list.
        if (this.messageLines.Count >= maxMessageLine) {
            messageLines.RemoveAt (0);
        }
        // The stored line carries a local "MM/dd HH:mm:ss" prefix, but the Unity log receives the
        // bare message.
        messageLines.Add (DateTime.Now.ToString ("MM/dd HH:mm:ss") + " " + message);
        Debug.Log (message);
	}

	public void DisplayAll()
	{
	    if (!this.display || this.messageLines.Count == 0)
        {
		    return;
	    }

	    // 初回のみ設定する
        if (this.style == null)
        {
            // The style is created lazily on the first draw, because GUI.skin is only available
            // inside OnGUI.
            this.style = new GUIStyle(GUI.skin.button);
            this.style.fontSize = fontSize;
            this.style.alignment = TextAnchor.LowerLeft;
        }

        // 表示
        GUILayout.BeginArea (new Rect (0, 0, Screen.width, Screen.height));
        GUILayout.BeginVertical ();
        // The flexible space takes up the free height, which pushes the label to the bottom of the
        // screen area.
        GUILayout.FlexibleSpace ();
        string displayMessages = string.Empty;
        // The lines are joined with newlines, oldest first, into a single label string.
        foreach (string message in this.messageLines) {
            if (displayMessages.Length != 0) {
                displayMessages += "\n";
            }
            displayMessages += message;
        }
        GUILayout.Label (displayMessages, style);
        GUILayout.EndVertical ();
        GUILayout.EndArea ();
	}
}
