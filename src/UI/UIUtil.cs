/*
 * Holds helpers for movable HUD elements: a grid texture builder, plus three methods keyed on
 * GameObject name. Those methods move position, scale and rotation between a RectTransform and
 * plugin config entries. A name that matches no case leaves both object and config unchanged,
 * though SaveWindowRotation still saves the config.
 */
using UnityEngine;

namespace MinimalUI.UI
{
	public class UIUtil
	{
		/// <summary>
		/// Fills every pixel with backgroundColor, then draws one-pixel lines on every cellSize-th
		/// column and row from 0. Width 100 with cellSize 25 gives lines at x 0, 25, 50 and 75,
		/// with none at the right edge. cellSize must be positive; with 0 the stepping loops never
		/// advance.
		/// </summary>
		public static Texture2D CreateGridTexture(int width, int height, int cellSize, Color lineColor, Color backgroundColor)
		{
			Texture2D texture = new Texture2D(width, height);

			// Set all pixels to the background color
			for (int x = 0; x < texture.width; x++)
			{
				for (int y = 0; y < texture.height; y++)
				{
					texture.SetPixel(x, y, backgroundColor);
				}
			}

			// Set pixels to the line color for the grid
			for (int x = 0; x < texture.width; x += cellSize)
			{
				for (int y = 0; y < texture.height; y++)
				{
					texture.SetPixel(x, y, lineColor);
				}
			}

			// Horizontal lines cross the vertical ones, repainting the shared pixels with the same
			// colour.
			for (int y = 0; y < texture.height; y += cellSize)
			{
				for (int x = 0; x < texture.width; x++)
				{
					texture.SetPixel(x, y, lineColor);
				}
			}

			// Apply changes to the texture
			texture.Apply();

			// Apply has already pushed the SetPixel changes to the texture before it is returned.
			return texture;
		}

		/// <summary>
		/// With initialLoad true, copies the stored anchored position onto the object; with false,
		/// records the object's current anchored position into config. Ten names are recognised,
		/// including the three food slots, the map and the guardian power element.
		/// </summary>
		internal static void SaveWindowPositions(GameObject go, bool initialLoad)
		{
			if (initialLoad)
			{
				switch (go.name)
				{
					case "MUI_HPBar":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomHealthBarPos.Value;
						break;

					case "MUI_StaminaBar":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomStaminaBarPos.Value;
						break;

					case "MUI_EitrBar":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomEitrBarPos.Value;
						break;

					case "MUI_FoodBar":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomFoodBarPos.Value;
						break;

					case "food0":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomFood1Pos.Value;
						break;

					case "food1":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomFood2Pos.Value;
						break;

					case "food2":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomFood3Pos.Value;
						break;

					case "MUI_GuardianPowerBar":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.CustomGpBarPos.Value;
						break;

					case "MUIMap":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.MuiMapPosition.Value;
						break;

					case "GuardianPower":

						go.GetComponent<RectTransform>().anchoredPosition = MinimalUIPlugin.GuardianPowerPosition.Value;
						break;
				}
			}
			else
			{
				// Assigning Value updates the config entry; this method does not call Config.Save
				// itself.
				switch (go.name)
				{
					case "MUI_HPBar":

						MinimalUIPlugin.CustomHealthBarPos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "MUI_StaminaBar":

						MinimalUIPlugin.CustomStaminaBarPos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "MUI_EitrBar":

						MinimalUIPlugin.CustomEitrBarPos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "MUI_FoodBar":

						MinimalUIPlugin.CustomFoodBarPos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "food0":

						MinimalUIPlugin.CustomFood1Pos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "food1":

						MinimalUIPlugin.CustomFood2Pos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "food2":

						MinimalUIPlugin.CustomFood3Pos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "MUI_GuardianPowerBar":

						MinimalUIPlugin.CustomGpBarPos.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "MUIMap":

						MinimalUIPlugin.MuiMapPosition.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;

					case "GuardianPower":

						MinimalUIPlugin.GuardianPowerPosition.Value = go.GetComponent<RectTransform>().anchoredPosition;
						break;
				}
			}
		}

		/// <summary>
		/// Scale is uniform on all three axes. With initialLoad true, the scale argument is ignored
		/// and the stored value is applied. With false, only the argument is stored and the
		/// transform is left as is. MUIMap and GuardianPower have no case here.
		/// </summary>
		internal static void SaveWindowScale(GameObject go, bool initialLoad, float scale)
		{
			if (initialLoad)
			{
				switch (go.name)
				{
					case "MUI_HPBar":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomHealthBarScale.Value, MinimalUIPlugin.CustomHealthBarScale.Value, MinimalUIPlugin.CustomHealthBarScale.Value);
						break;

					case "MUI_StaminaBar":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomStaminaBarScale.Value, MinimalUIPlugin.CustomStaminaBarScale.Value, MinimalUIPlugin.CustomStaminaBarScale.Value);
						break;

					case "MUI_EitrBar":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomEitrBarScale.Value, MinimalUIPlugin.CustomEitrBarScale.Value, MinimalUIPlugin.CustomEitrBarScale.Value);
						break;

					case "MUI_FoodBar":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomFoodBarScale.Value, MinimalUIPlugin.CustomFoodBarScale.Value, MinimalUIPlugin.CustomFoodBarScale.Value);
						break;

					case "food0":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomFood1Scale.Value, MinimalUIPlugin.CustomFood1Scale.Value, MinimalUIPlugin.CustomFood1Scale.Value);
						break;

					case "food1":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomFood2Scale.Value, MinimalUIPlugin.CustomFood2Scale.Value, MinimalUIPlugin.CustomFood2Scale.Value);
						break;

					case "food2":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomFood3Scale.Value, MinimalUIPlugin.CustomFood3Scale.Value, MinimalUIPlugin.CustomFood3Scale.Value);
						break;

					case "MUI_GuardianPowerBar":

						go.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CustomGpBarScale.Value, MinimalUIPlugin.CustomGpBarScale.Value, MinimalUIPlugin.CustomGpBarScale.Value);
						break;
				}
            }
            else
			{
                // For example, a scale of 1.2 passed for MUI_FoodBar sets CustomFoodBarScale to
                // 1.2 and changes nothing else.
                switch (go.name)
                {
                    case "MUI_HPBar":

                        MinimalUIPlugin.CustomHealthBarScale.Value = scale;
                        break;

                    case "MUI_StaminaBar":

                        MinimalUIPlugin.CustomStaminaBarScale.Value = scale;
                        break;

                    case "MUI_EitrBar":

                        MinimalUIPlugin.CustomEitrBarScale.Value = scale;
                        break;

                    case "MUI_FoodBar":

                        MinimalUIPlugin.CustomFoodBarScale.Value = scale;
                        break;

                    case "food0":

                        MinimalUIPlugin.CustomFood1Scale.Value = scale;
                        break;

                    case "food1":

                        MinimalUIPlugin.CustomFood2Scale.Value = scale;
                        break;

                    case "food2":

                        MinimalUIPlugin.CustomFood3Scale.Value = scale;
                        break;

                    case "MUI_GuardianPowerBar":

                        MinimalUIPlugin.CustomGpBarScale.Value = scale;
                        break;
                }

			}
		}

		/// <summary>
		/// Stores rotation for the five bar names only and has no loading direction. Callers such
		/// as EitrBar.Create apply the angle to the transform themselves.
		/// </summary>
		internal static void SaveWindowRotation(GameObject go, int rotation)
		{
			switch (go.name)
			{
				case "MUI_HPBar":

					MinimalUIPlugin.CustomHealthBarRotation.Value = rotation;
					break;

				case "MUI_StaminaBar":

					MinimalUIPlugin.CustomStaminaBarRotation.Value = rotation;
					break;

				case "MUI_EitrBar":

					MinimalUIPlugin.CustomEitrBarRotation.Value = rotation;
					break;

				case "MUI_FoodBar":

					MinimalUIPlugin.CustomFoodBarRotation.Value = rotation;
					break;

				case "MUI_GuardianPowerBar":

					MinimalUIPlugin.CustomGpBarRotation.Value = rotation;
					break;
			}
			// The config is saved on every call, even when no case matched.
			MinimalUIPlugin.instance.Config.Save();
		}
	}
}
