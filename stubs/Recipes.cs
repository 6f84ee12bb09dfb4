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
        /// <summary>For a code that ends in *: the name under which the output code takes what the * matched.</summary>
        public string Name;
        public bool IsTool;

        /// <summary>Whether a stack is this ingredient; for a wildcard code, what the * matched.</summary>
        public bool Matches(ItemStack stack, out string wildcard)
        {
            AssetLocation code = stack.Collectible.Code;
            string prefix = Code.Path.TrimEnd('*');
            wildcard = Code.Path.EndsWith("*") && code.Path.StartsWith(prefix) ? code.Path.Substring(prefix.Length) : null;
            return stack.Class == Type && code.Domain == Code.Domain && (wildcard != null || code.Path == Code.Path) && stack.StackSize >= Quantity;
        }
    }

    public class GridRecipe
    {
        public string IngredientPattern;
        public Dictionary<string, CraftingRecipeIngredient> Ingredients;
        public CraftingRecipeIngredient Output;
        public string CopyAttributesFrom;
        [JsonIgnore] public AssetLocation Name;
        [JsonIgnore] public Datastructures.JsonObject Attributes;
    }

    class AssetLocationConverter : JsonConverter<AssetLocation>
    {
        public override AssetLocation ReadJson(JsonReader reader, Type objectType, AssetLocation existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            reader.Value is string code ? new AssetLocation(code) : null;
        public override void WriteJson(JsonWriter writer, AssetLocation value, JsonSerializer serializer) => writer.WriteValue(value?.ToString());
    }
}
