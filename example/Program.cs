// The host's part of the example: it loads the plug-in through the loader's stand-in into the game's
// stand-in, plays a few frames and prints what the plug-in's HUD shows.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using MinimalUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

string gameFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
Paths.BepInExRootPath = Path.Combine(gameFolder, "BepInEx");
Console.WriteLine($"Game folder: {gameFolder}");
Chainloader.LoadPlugin<MinimalUIPlugin>();

// The main menu, then the game. No minimap: its skin's prefab is in the map bundle, a blank placeholder here.
var menu = new GameObject("FejdStartup").AddComponent<FejdStartup>();
Host.Frame();
UnityEngine.Object.Destroy(menu.gameObject);

var player = new GameObject("Player").AddComponent<Player>();
player.m_baseHP = player.m_maxHealth = player.m_health = 100f;
new GameObject("MessageHud").AddComponent<MessageHud>();
new GameObject("Menu").AddComponent<Menu>();
new GameObject("InventoryGui").AddComponent<InventoryGui>();
new GameObject("Hud").AddComponent<Hud>();
Host.Frame();

// A hit, then a meal.
player.Damage(new HitData { m_damage = 80f });
var meat = new ItemDrop.ItemData();
meat.m_shared.m_name = "Cooked meat";
meat.m_shared.m_food = 30f;
meat.m_shared.m_foodBurnTime = 1200f;
player.GetInventory().AddItem(meat);
player.EatFood(meat);
for (int i = 0; i < 60; i++) Host.Frame();

Transform hudroot = Hud.instance.m_rootObject.transform;
string Shown(string bar) => hudroot.Find(bar)?.GetComponentsInChildren<TMP_Text>().FirstOrDefault()?.text ?? "(hidden)";
Console.WriteLine($"MUI_HPBar: {Shown("MUI_HPBar")}");
Console.WriteLine($"MUI_StaminaBar: {Shown("MUI_StaminaBar")}");
Transform food = hudroot.Find("MUI_FoodBar/food0");
Console.WriteLine($"MUI_FoodBar food0: {(food.gameObject.activeInHierarchy ? food.Find("time").GetComponent<Text>().text : "(hidden)")}");
Console.WriteLine($"Weight: {Hud.instance.m_statusEffectListRoot.Find("WeightSE/TimeText")?.GetComponent<TMP_Text>().text ?? "(off)"}");
Console.WriteLine($"Settings file: {Path.Combine(Paths.ConfigPath, "Renberex.MinimalUI.cfg")}");
