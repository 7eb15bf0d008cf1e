using MinimalUI.UI.TemplateUI;
using TMPro;
using UnityEngine;

namespace MinimalUI.UI.MonoScripts
{
    /// <summary>
    /// Moves, scales or turns a HUD element with the mouse while edit mode is on. ApplyDragWindowCntrl
    /// adds it with an EventTrigger that calls BeginDrag when a drag starts and Drag on each move.
    /// </summary>
    public class DragNDrop : MonoBehaviour
    {
        private Vector3 lastMousePos;
        // Where the element would be without grid snapping, so small moves add up to a whole cell.
        private Vector3 dragPosition;
        private bool rotating;

        /// <summary>
        /// With the rotation shortcut held, turns the element a quarter turn and stores it; the rest
        /// of that drag does nothing.
        /// </summary>
        public void BeginDrag()
        {
            if (!HudUpdatePatchCheckTemplateActive.isEditing) return;
            lastMousePos = Input.mousePosition;
            dragPosition = transform.position;
            rotating = MinimalUIPlugin.KeyboardShortcutRotation.Value.IsPressed();
            if (!rotating) return;

            // The bars' Create() maps a stored rotation r to the angle 90 - r, in quarter turns, so
            // the stored value is read back from the angle and moved on by 90.
            int rotation = ((90 - Mathf.RoundToInt(transform.localEulerAngles.z)) % 360 + 360 + 90) % 360;
            int angle = 90 - (rotation / 90 % 4) * 90;
            transform.localEulerAngles = new Vector3(0, 0, angle);
            // Texts stay upright, as the bars' Create() counter-rotates them.
            foreach (TMP_Text text in GetComponentsInChildren<TMP_Text>())
                text.transform.rotation = Quaternion.identity;
            UIUtil.SaveWindowRotation(gameObject, rotation);
        }

        /// <summary>
        /// With the resize shortcut held, scales the element with the mouse's vertical movement;
        /// otherwise moves it with the mouse, snapped to the grid's cells while snapping is on.
        /// </summary>
        public void Drag()
        {
            if (!HudUpdatePatchCheckTemplateActive.isEditing || rotating) return;
            Vector3 delta = Input.mousePosition - lastMousePos;
            lastMousePos = Input.mousePosition;

            if (MinimalUIPlugin.KeyboardShortcut.Value.IsPressed())
            {
                float scale = transform.localScale.x + delta.y * 0.01f;
                transform.localScale = new Vector3(scale, scale, scale);
                UIUtil.SaveWindowScale(gameObject, false, scale);
                return;
            }

            dragPosition += delta;
            float cell = Constants.GridCellSize;
            transform.position = HudUpdatePatchCheckTemplateActive.isGridSnapping
                ? new Vector3(Mathf.RoundToInt(dragPosition.x / cell) * cell, Mathf.RoundToInt(dragPosition.y / cell) * cell, dragPosition.z)
                : dragPosition;
            UIUtil.SaveWindowPositions(gameObject, false);
        }
    }
}
