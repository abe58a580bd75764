// Stand-in for PoqXert's MessageBox: shows an object "MsgBox" with the caption, the message and
// YES / NO buttons that call the callback with the box's id.
using UnityEngine;
using UnityEngine.UI;

namespace PoqXert.MessageBox
{
    public enum DialogResult { YES, NO }
    public enum MsgBoxButtons { YES_NO }
    public enum MsgBoxStyle { Question }
    public delegate void DialogResultMethod(int id, DialogResult btn);

    public static class MsgBox
    {
        static GameObject box;

        /// <summary>
        /// The buttons and style arguments are ignored here, so every box shows YES and NO whatever
        /// is passed.
        /// </summary>
        public static void Show(int id, string message, string caption, MsgBoxButtons buttons, MsgBoxStyle style, DialogResultMethod method)
        {
            Close();
            box = new GameObject("MsgBox");
            Add("Caption", caption);
            Add("Message", message);
            Add("YES", "YES").AddComponent<Button>().onClick.AddListener(() => method(id, DialogResult.YES));
            Add("NO", "NO").AddComponent<Button>().onClick.AddListener(() => method(id, DialogResult.NO));
        }

        static GameObject Add(string name, string text)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(box.transform, false);
            go.AddComponent<Text>().text = text;
            return go;
        }

        public static void Close()
        {
            if (box != null)
                Object.Destroy(box);
            box = null;
        }
    }
}
