/*
 * Keeps three fixed name lists, grouped as engine textures, interface textures and interface
 * models; each is an array exposed as IReadOnlyList, so callers can't add or remove names.
 */
using System.Collections.Generic;

namespace IxriNo.W3DEx.Analysers
{
    /// <summary>
    /// Files that the game's engine loads by name itself, so no data file references them.
    /// </summary>
    public static class HardcodedData
    {
        public static IReadOnlyList<string> EngineTextures { get; } = new[]
        {
            "Sun.tga", "SunHalo.tga", "MoonHalo.tga", "FullMoon.tga", "PartMoon.tga", "Star.tga", "CloudLayer.tga",
            "LightningBolt.tga", "LightningSource.tga", "WeatherParticles.tga",
            "REN_death.tga", "REN_spawn.tga", "REN_repair.tga", "REN_shock.tga",
        };

        /// <summary>
        /// Extensions here are upper case, as in HUD_MAIN.TGA, while the engine list uses .tga.
        /// </summary>
        public static IReadOnlyList<string> InterfaceTextures { get; } = new[]
        {
            "HUD_MAIN.TGA", "HUD_CHATPBOX.TGA", "FONT12x16.TGA", "FONT6x8.TGA", "HD_reticle.tga", "HD_reticle_hit.tga",
        };

        /// <summary>
        /// Unlike the texture lists, these names carry no extension.
        /// </summary>
        public static IReadOnlyList<string> InterfaceModels { get; } = new[]
        {
            "IF_RENLOGO", "IF_TITLETRANS", "IF_EVAGIZMO", "IF_BACK01", "HUD_GDIWINBAN", "HUD_NODWINBAN",
        };
    }
}
