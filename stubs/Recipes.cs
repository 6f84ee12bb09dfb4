// Stand-in for the game's modding API: grid recipes as the asset files give them
// (Vintagestory.API.Common). Only what the parts, the example host and the tests call.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Vintagestory.API.Common
{
    public class CraftingRecipeIngredient
    {
        public EnumItemClass Type;
        [JsonConverter(typeof(AssetLocationConverter))] public AssetLocation Code;
        public int Quantity = 1;
    }

    public class GridRecipe
    {
        public string IngredientPattern;
        public Dictionary<string, CraftingRecipeIngredient> Ingredients;
        public int Width, Height;
        public CraftingRecipeIngredient Output;
        [JsonIgnore] public AssetLocation Name;
    }

    class AssetLocationConverter : JsonConverter<AssetLocation>
    {
        public override AssetLocation ReadJson(JsonReader reader, Type objectType, AssetLocation existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            reader.Value is string code ? new AssetLocation(code) : null;
        public override void WriteJson(JsonWriter writer, AssetLocation value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());
    }
}
