/*
 * Checks that loading registers the plug-in in Chainloader under its GUID, writes a settings file
 * holding all five numbered sections, and that starting a game adds MUI_HPBar to the HUD.
 */
using System.IO;
using BepInEx.Bootstrap;
using Xunit;

namespace MinimalUI.Tests;

public class LoadTests
{
    [Fact]
    public void Loading_writes_the_settings_records_the_plugin_and_patches_the_game()
    {
        Game.Reset();
        Assert.Same(Game.Plugin, Chainloader.PluginInfos["Renberex.MinimalUI"].Instance);
        string settings = File.ReadAllText(Game.ConfigFile);
        foreach (string section in new[] { "[1 - General]", "[2 - Quality]", "[3 - Health Bar]", "[4 - Positions]", "[5 - MUI Minimap]" })
            Assert.Contains(section, settings);

        Game.Start();
        Assert.NotNull(Game.HudRoot.Find("MUI_HPBar"));
    }
}
