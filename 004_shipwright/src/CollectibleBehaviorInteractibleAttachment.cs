/*
 * Lets an item attached to an entity step through variant states and play a use sound when the
 * entity is interacted with. OnInteract reads the stack's "states" attribute and swaps the slot's
 * stack for the item whose code carries the next state. Unless Ctrl is held, it then plays the
 * "useSound" attribute on the client, behind a cooldown kept in the stack's temporary attributes.
 * OnLoaded must run first, because it stores the API that OnInteract uses to look up items and
 * read the clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace shipwright;

public class CollectibleBehaviorInteractibleAttachment : CollectibleBehavior, IAttachedInteractions, IAttachedListener
{
    /// <summary>
    /// Set only in OnLoaded; OnInteract reads World through it, so interactions before loading
    /// would find it null.
    /// </summary>
    public ICoreAPI _api;
    /// <summary>
    /// InteractSound and SoundTimer are overwritten from the stack on every non-Ctrl interaction,
    /// so they hold only the values of the most recent stack handled.
    /// </summary>
    public string InteractSound;
    public float SoundTimer;

    // Global logger for static debug views
    public static ILogger Logger { get; private set; }
    public CollectibleBehaviorInteractibleAttachment(CollectibleObject collObj) : base(collObj)
    {
    }

    /// <summary>
    /// Attach and detach are always allowed; the other listener hooks in this class are empty.
    /// </summary>
    public bool OnTryAttach(ItemSlot itemslot, int slotIndex, Entity toEntity)
    {
        return true;
    }

    public void OnAttached(ItemSlot itemslot, int slotIndex, Entity toEntity, EntityAgent byEntity)
    {
    }

    public void OnDetached(ItemSlot bagSlot, int slotIndex, Entity fromEntity, EntityAgent byEntity)
    {
    }

    public void OnReceivedClientPacket(ItemSlot bagSlot, int slotIndex, Entity onEntity, IServerPlayer player,
        int packetid, byte[] data, ref EnumHandling handled, Action onRequireSave)
    {
    }

    public bool OnTryDetach(ItemSlot itemslot, int slotIndex, Entity fromEntity)
    {
        return true;
    }

    public void OnEntityDeath(ItemSlot itemslot, int slotIndex, Entity onEntity, DamageSource damageSourceForDeath)
    {
    }

    public void OnEntityDespawn(ItemSlot itemslot, int slotIndex, Entity onEntity, EntityDespawnData despawn)
    {
    }

    public virtual void OnInteract(ItemSlot bagSlot, int slotIndex, Entity onEntity, EntityAgent byEntity, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled, Action onRequireSave)
    {
        if ((bagSlot.Itemstack.ItemAttributes["states"]?.Exists ?? false))
        {
            List<string> states = bagSlot.Itemstack.ItemAttributes["states"].AsArray<string>().ToList();
            string code = bagSlot.Itemstack.Item.Code.ToString();
            string currentState = bagSlot.Itemstack.Item.Variant["state"];
            string newState;
            if (!byEntity.Controls.CtrlKey)
            {
                // FindIndex gives -1 when the current state is not listed, which lands on index 0;
                // with states [a,b,c] and current c, (2+1)%3 = 0 wraps back to a.
                newState = states[(states.FindIndex((x => x == currentState)) + 1) % states.Count];
            }
            else
            {
                // reset
                newState = states[0];
            }
            string[] parts = code.Split(":");
            // Replace swaps every occurrence of the current state text in the path, not only the
            // variant part.
            parts[1] = parts[1].Replace(currentState, newState);
            code = $"{parts[0]}:{parts[1]}";

            var item = _api.World.GetItem(new AssetLocation(code));
            // If no item exists under the rebuilt code, the slot keeps its old stack and nothing
            // is saved.
            if (item != null)
            {
                // The new ItemStack starts with empty temporary attributes, so the cooldown stamp
                // is copied across by hand.
                float lastPlayerMs = bagSlot.Itemstack.TempAttributes.GetFloat("lastPlayerMs", -99999);
                bagSlot.Itemstack = new ItemStack(item);
                bagSlot.Itemstack.TempAttributes.SetFloat("lastPlayerMs", lastPlayerMs);
                bagSlot.MarkDirty();
                onEntity.MarkShapeModified();
                onRequireSave?.Invoke();
            }



        }
        // The state change above has already run by now, even when handled is PreventSubsequent;
        // that flag only stops the sound.
        if ((bagSlot.Itemstack.ItemAttributes["useSound"]?.Exists ?? false) &&
            !byEntity.Controls.CtrlKey)
        {
            InteractSound = bagSlot.Itemstack.ItemAttributes["useSound"].AsString();
            SoundTimer = bagSlot.Itemstack.ItemAttributes["useSoundTimeInSeconds"].AsFloat(1f);
            if (
                handled == EnumHandling.PreventSubsequent
            )
            { return; }

            float interval = SoundTimer * 1000;
            long currentTime = _api.World.ElapsedMilliseconds;
            // A state change carries the time over to the new stack, so the cooldown still holds.
            float lastAction = bagSlot.Itemstack.TempAttributes.GetFloat("lastPlayerMs", -99999);

            // Defensive against reset
            if (lastAction > currentTime)
            {
                // Example: interval 1000, current 500, stored 9000; lastAction becomes -501, so
                // the gap is 1001 and the sound may play.
                lastAction = currentTime - interval - 1;
            }

            // Example: interval 1000, current 5000, last 4500; the gap of 500 is within the
            // cooldown, so the method returns.
            if (currentTime - lastAction <= interval)
            {
                return;
            }

            bagSlot.Itemstack.TempAttributes.SetFloat("lastPlayerMs", currentTime);

            // The cooldown stamp is written on both sides, but only the client plays the sound and
            // logs.
            if (_api.Side == EnumAppSide.Client)
            {
                byEntity.World.PlaySoundAt(new AssetLocation(InteractSound), byEntity);

                Logger.Notification("Shipwright: " + Lang.Get(" - shipwright:ATTest - ") + "Attachment sound is being started");
            }



        }
    }

    public override void OnLoaded(ICoreAPI api)
    {
        Logger = api.Logger;
        _api = api;
    }
}
