// Stand-in for the game's UI objects (not the game): a small builder the game stand-ins use to make their UI.
using UnityEngine;

internal static class GameUI
{
    // Creates the UI object at `path` ("a/b/c") under parent; missing intermediate objects are created,
    // existing ones reused. Each has a RectTransform and layer 5; `components` go on the last one.
    public static RectTransform Make(Transform parent, string path, params System.Type[] components)
    {
        Transform current = parent;
        foreach (string name in path.Split('/'))
        {
            Transform child = current != null ? current.Find(name) : null;
            if (child == null)
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.layer = 5;
                if (current != null) go.transform.SetParent(current, false);
                child = go.transform;
            }
            current = child;
        }
        foreach (System.Type type in components)
            if (current.gameObject.GetComponent(type) == null) current.gameObject.AddComponent(type);
        return (RectTransform)current;
    }

    public static T Make<T>(Transform parent, string path) where T : Component =>
        Make(parent, path, typeof(T)).GetComponent<T>();
}
