/*
 * Flashes an Image between a given colour and its starting colour, restarting any flash that is
 * already running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.UI.MonoScripts
{
    public class ColoredFlash : MonoBehaviour
    {
        [Tooltip("Duration of the flash.")]
        [SerializeField]
        private float duration;

        private Image barImage;
        private Color originalColor;
        private Coroutine flashRoutine;

        private void Start()
        {
            // The colour is captured once here, so a flash always restores the colour the image
            // had at Start.
            barImage = GetComponent<Image>();
            originalColor = barImage.color;
        }

        public void Flash(Color color)
        {
            if (flashRoutine != null) StopCoroutine(flashRoutine);
            // Nothing starts while the image is inactive. Each cycle waits 0.5 s, shows the flash
            // colour, waits 0.5 s and restores, so six cycles take 6 seconds.
            if (barImage.IsActive()) flashRoutine = StartCoroutine(FlashRoutine(color));
        }

        private IEnumerator FlashRoutine(Color color)
        {
            for (int i = 0; i < 6; i++)
            {
                yield return new WaitForSeconds(0.5f);
                barImage.color = color;
                yield return new WaitForSeconds(0.5f);

                barImage.color = originalColor;
            }

            StopCoroutine(flashRoutine);
        }
    }
}
