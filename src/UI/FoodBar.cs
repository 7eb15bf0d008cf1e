/*
 * Turns a clone of the game's health panel into a food display: one horizontal segment per active
 * food, plus separate icon and timer slots. Create builds the clone, hides its health parts and
 * caches the transforms in CustomBars. UpdateFood sizes the segments and fills in the slots from
 * the player's foods. The stamina bar must be built before Create runs, and Create must run before
 * UpdateFood.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.UI
{
    public class FoodBar
    {
        /// <summary>
        /// Positions the panel from CustomBars.StaminaBarRoot, so that bar must already exist.
        /// Exceptions are logged by message only.
        /// </summary>
        internal static void Create()
        {
            try
            {
                CustomBars.FoodPanel = UnityEngine.Object.Instantiate(Hud.instance.m_healthPanel, Hud.instance.transform.Find("hudroot"));
                CustomBars.FoodPanel.gameObject.name = "MUI_FoodBar";
                CustomBars.FoodPanel.gameObject.SetActive(true);

                int angle = (90 - (MinimalUIPlugin.CustomFoodBarRotation.Value / 90 % 4) * 90);
                CustomBars.FoodBarRoot = CustomBars.FoodPanel.Find("Food").GetComponent<RectTransform>();
                // The panel and its "Food" child both get the same angle. Because "Food" is a
                // child of the panel, it ends up turned by twice that angle relative to hudroot.
                CustomBars.FoodPanel.localEulerAngles = new Vector3(0f, 0f, angle);

                CustomBars.FoodBarRoot.localEulerAngles = new Vector3(0f, 0f, angle);

                Vector3 position = CustomBars.StaminaBarRoot.transform.position;
                // Places the panel 40 units left of the stamina bar's x and 20 above its anchored
                // y.
                CustomBars.FoodPanel.anchoredPosition = new Vector2(position.x - 40, CustomBars.StaminaBarRoot.GetComponent<RectTransform>().anchoredPosition.y + 20);

                CustomBars.Food0 = CustomBars.FoodPanel.Find("food0").GetComponent<RectTransform>();
                CustomBars.Food1 = CustomBars.FoodPanel.Find("food1").GetComponent<RectTransform>();
                CustomBars.Food2 = CustomBars.FoodPanel.Find("food2").GetComponent<RectTransform>();
                CustomBars.Foodicon = CustomBars.FoodPanel.Find("foodicon (1)").GetComponent<RectTransform>();

                MinimalUIPlugin.ApplyDragWindowCntrl(CustomBars.FoodPanel.Find("food0").gameObject);
                MinimalUIPlugin.ApplyDragWindowCntrl(CustomBars.FoodPanel.Find("food1").gameObject);
                MinimalUIPlugin.ApplyDragWindowCntrl(CustomBars.FoodPanel.Find("food2").gameObject);

                // The slots and icon are direct children of the panel. Turning them by -angle
                // cancels the panel's rotation, so icons and timers stay upright.
                CustomBars.Food0.localEulerAngles = new Vector3(0f, 0f, -angle);
                CustomBars.Food1.localEulerAngles = new Vector3(0f, 0f, -angle);
                CustomBars.Food2.localEulerAngles = new Vector3(0f, 0f, -angle);
                CustomBars.Foodicon.localEulerAngles = new Vector3(0f, 0f, -angle);

                // Hides the health-related parts of the clone so only the food elements remain.
                CustomBars.FoodPanel.Find("Health").gameObject.SetActive(false);
                CustomBars.FoodPanel.Find("darken").gameObject.SetActive(false);
                CustomBars.FoodPanel.Find("healthicon").gameObject.SetActive(false);
                CustomBars.FoodPanel.Find("foodicon").gameObject.SetActive(false);
                CustomBars.Foodicon.gameObject.SetActive(false);

                UIUtil.SaveWindowPositions(CustomBars.FoodPanel.Find("food0").gameObject, true);
                UIUtil.SaveWindowPositions(CustomBars.FoodPanel.Find("food1").gameObject, true);
                UIUtil.SaveWindowPositions(CustomBars.FoodPanel.Find("food2").gameObject, true);
                UIUtil.SaveWindowPositions(CustomBars.FoodPanel.gameObject, true);

                // Each food slot and the whole panel get their own scale setting, so they can be
                // resized independently.
                UIUtil.SaveWindowScale(CustomBars.FoodPanel.Find("food0").gameObject, true, MinimalUIPlugin.CustomFoodBarScale.Value);
                UIUtil.SaveWindowScale(CustomBars.FoodPanel.Find("food1").gameObject, true, MinimalUIPlugin.CustomFood1Scale.Value);
                UIUtil.SaveWindowScale(CustomBars.FoodPanel.Find("food2").gameObject, true, MinimalUIPlugin.CustomFood2Scale.Value);
                UIUtil.SaveWindowScale(CustomBars.FoodPanel.gameObject, true, MinimalUIPlugin.CustomFood3Scale.Value);
                UIUtil.SaveWindowRotation(CustomBars.FoodPanel.gameObject, MinimalUIPlugin.CustomFoodBarRotation.Value);
                MinimalUIPlugin.ToggleFoodHealthPanel(null, null);
            }
            catch (Exception e)
            {
                MinimalUIPlugin.MinimalUILogger.LogError($"FoodPanel.Create() " + e.Message);
            }
        }

        /// <summary>
        /// Sizes each food segment in proportion to the health it grants, starting after the
        /// base-health segment. It also shows each food's icon and remaining time. There is no
        /// try/catch here, so a missing child throws to the caller.
        /// </summary>
        public static void UpdateFood(Player player)
        {
            List<Player.Food> foods = player.GetFoods();
            float baseFoodHp = player.GetBaseFoodHP();
            // Uses 32 units of width per 25 HP. A base of 25 HP gives 32, and 40 HP gives 51.2.
            float baseWidth = baseFoodHp / 25f * 32f;

            RectTransform baseBar = CustomBars.FoodBarRoot.Find("baseBar").GetComponent<RectTransform>();
            baseBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, baseWidth);

            float offset = baseWidth;

            // Slots follow the game's own food bar count. Segments are looked up by the game bar's
            // name, and icons and timers by "food{i}"/"foodicon{i}", so the cloned hierarchy must
            // keep those names.
            for (int i = 0; i < Hud.instance.m_foodBars.Length; i++)
            {
                Image foodBar = Hud.instance.m_foodBars[i];
                Image foodIcon = Hud.instance.m_foodIcons[i];

                if (i < foods.Count)
                {
                    Player.Food food = foods[i];
                    Image image = CustomBars.FoodBarRoot.Find(foodBar.name).GetComponent<Image>();
                    Image iconImage = CustomBars.FoodPanel.Find($"food{i}").Find($"foodicon{i}").GetComponent<Image>();
                    Text text = CustomBars.FoodPanel.Find($"food{i}").Find("time").GetComponent<Text>();

                    image.gameObject.SetActive(true);
                    image.color = foodBar.color;
                    // The position and size are copied from the game bar, but the position is
                    // replaced next and only the width is resized. So only the game bar's height
                    // survives.
                    image.rectTransform.anchoredPosition = foodBar.rectTransform.anchoredPosition;
                    image.rectTransform.sizeDelta = foodBar.rectTransform.sizeDelta;
                    float width = food.m_health / 25f * 32f;
                    image.rectTransform.anchoredPosition = new Vector2(offset, 0f);
                    // The displayed width is rounded up, but the offset advances by the exact
                    // width. For example, a 30 HP food spans 38.4, shows as 39 and moves the next
                    // start by 38.4. Neighbouring segments therefore overlap by less than a unit
                    // instead of leaving gaps.
                    image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Ceil(width));
                    offset += width;

                    iconImage.sprite = foodIcon.sprite;
                    iconImage.gameObject.SetActive(true);
                    iconImage.color = foodIcon.color;

                    text.gameObject.SetActive(true);
                    // From a minute upward the time shows in whole minutes, rounded up, so 61 s
                    // reads "2m". Below that it shows floored seconds, so 59.7 reads "59s".
                    if (food.m_time >= 60f)
                    {
                        text.text = Mathf.CeilToInt(food.m_time / 60f).ToString() + "m";
                        text.color = Color.white;
                        continue;
                    }
                    text.text = Mathf.FloorToInt(food.m_time).ToString() + "s";
                    // Alpha swings between -0.2 and 1.0 with a period of about 0.63 s, making the
                    // seconds countdown blink.
                    text.color = new Color(1f, 1f, 1f, 0.4f + Mathf.Sin(Time.time * 10f) * 0.6f);
                }
                else
                {
                    Image image = CustomBars.FoodBarRoot.Find(foodBar.name).GetComponent<Image>();
                    Image iconImage = CustomBars.FoodPanel.Find($"food{i}").Find($"foodicon{i}").GetComponent<Image>();
                    Text text = CustomBars.FoodPanel.Find($"food{i}").Find("time").GetComponent<Text>();

                    image.gameObject.SetActive(false);
                    iconImage.gameObject.SetActive(false);
                    text.gameObject.SetActive(false);
                }
            }

            // The frame width follows the player's full max health on the same scale, so 100 HP
            // gives 128.
            float totalWidth = Mathf.Ceil(player.GetMaxHealth() / 25f * 32f);
            CustomBars.FoodBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalWidth);
        }
    }
}
