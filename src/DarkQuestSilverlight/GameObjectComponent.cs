/*
 * Defines data-only components that refer back to their GameObject through the shared Owner field.
 * They hold a special power's targeting and cost settings, the images and grid placement used to
 * draw an object, and an item's stats and attached skill. None of these classes has behavior;
 * other code fills and reads the fields.
 */
using System;
using DarkQuestSilverlight;

namespace DarkQuestSilverlight
{
    public class GameObjectComponent
    {
        public GameObject Owner;
    }


    public class SpecialPowerComponent : GameObjectComponent
    {
        public SpellCastMethod Cast;
        /// <summary>
        /// A power starts with a single charge unless set otherwise.
        /// </summary>
        public int Charges = 1;
        public int MinTargets;
        public int MaxTargets;
        public TargetAlignmentId[] Alignment;
        public TargetGroupId[] Targets;
        public int MinRange;
        public int MaxRange;
        public bool IsStackable;
        public int Gold = 0;
        public bool MustBeInRange;
        public SpecialPowerTypeId TypeId;
        public string LearnHero = null;
        public bool LineofSight = true;
        public bool IsFreeAction = false;
        public bool IsBulk = false;

        public bool CanTargetDiagonally = true;
        public bool CanTargetAdjacent = true;
    }

    public class VisualComponent : GameObjectComponent
    {
        public string[] ImageVariations;
        public string ImageBroken;
        public string ImageOpen;
        public string ImageHurt;
        public string ImageAttacking;

        public string ImageCastSpell;
        public string ImageDead;
        public string ImageUsed;
        public string ImageHappy;
        public string ImageTriggered;

        /// <summary>
        /// (0,0) until the object is placed on the grid.
        /// </summary>
        public GridCell Position = new GridCell();
        public GridCell LastPosition = new GridCell();
        /// <summary>
        /// Footprint in grid cells, one by one by default.
        /// </summary>
        public GridCell Size = new GridCell(1, 1);
        public GridCell RenderHotIndex = new GridCell(0, 0);
        /// <summary>
        /// Defaults to (0.5, 0.5), halfway along each axis.
        /// </summary>
        public Vector2 RenderCenter = new Vector2(0.5f, 0.5f);
        public Vector2 DrawOffset = new Vector2(0f, 0f);
    }

    public class ItemComponent : GameObjectComponent
    {
        public ItemSlot Slot;
        public string Id;
        public string Name;
        public DamageType Weapons;
        public string Description;
        public int Gold;
        public int CreditsCost;
        public int Durability;
        public int DurabilityRemaining;
        public bool DiagonalAttack;
        public bool DiagonalMovement;
        public int Range;
        /// <summary>
        /// Nine modifier slots, all null until assigned.
        /// </summary>
        public ValueModifier[] Attributes = new ValueModifier[9];
        public string SkillId;
        /// <summary>
        /// Held separately from SkillId and null until set.
        /// </summary>
        public SpecialPowerComponent Skill;
        public int Charges;
        public ItemType Type;
    }
}
