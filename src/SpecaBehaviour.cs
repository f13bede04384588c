/*
 * Defines one special ability: its target area, target filter, effect kind, cooldown and the name
 * of the effect routine it runs. Callers pick a facing with GetCurrentDir and a clamped reach with
 * GetCurrentRange, then pass both to FilterSpecaTargets. That method moves each actor's offset
 * from the caster into the ability's local frame and tests it against the area shape and the
 * filter. GetAction finds the effect coroutine by name through reflection. SetCooldownTime starts
 * a cooldown, and Update counts it down on battle time until isReady turns true.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;

public sealed class SpecaBehaviour : MonoBehaviour
{
    /// <summary>
    /// Shape settings for the area. Each form reads width_radius, height_angle and offset in its
    /// own way inside FilterSpecaTargets.
    /// </summary>
    [Serializable]
    public class SpecaArea
    {
        public enum Form { None, All, Square, Circle, Torus, AllySide, EnemySide, BattleField, Cross }

        public Form	form		= Form.None;
        public bool	directional		= false;
        public float	offset		= 0;
        public float	width_radius= 0;
        public float	height_angle= 0;
        public float	freeRange	= 0;

        public override bool Equals(object obj)
        {
            return Equals(obj as SpecaArea);
        }

        /// <summary>
        /// Two areas are equal when all six fields match exactly, floats included; the same
        /// reference is equal straight away.
        /// </summary>
        public bool Equals(SpecaArea area)
        {
            if (area == null) return false;
            if (System.Object.ReferenceEquals(this, area)) return true;
            if (area.form != form) return false;
            if (area.directional != directional) return false;
            if (area.offset != offset) return false;
            if (area.width_radius != width_radius) return false;
            if (area.height_angle != height_angle) return false;
            if (area.freeRange != freeRange) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public enum EffectType  { None, Buff, Debuff, Damage, Heal, Dispel, Purify, Summon, Revive, Music };
    public enum FilterType  { None, All, Self, AllyParty, AllyInBase, AllyOutpost, AllyPartyAndSummon, AllyPartyAndOutpost, EnemyParty, EnemyInBase, EnemyOutpost, EnemyPartyAndSummon, EnemyPartyAndOutpost, DeadAlly, DeadEnemy };

    public string 		specaName = "";
    [TextArea(3,3)] 
    public string 		specaDesc = "";
    [SpecaEffects] 
    public string 		specaEffect = "";
    public int 			cost;
    public SpecaArea 	area;
    public FilterType 	filter;
    public EffectType 	effectType;
    public bool			isRandomTarget;
    public bool			isSuperSpell;

    /// <summary>
    /// A value of zero means no cooldown is running, and isReady and cooldownRatio both depend on
    /// that.
    /// </summary>
    float				cooldownTime; // second
    float				cooldownTimer;

    public bool			isReady		{	get { return cooldownTime == 0; } }
    /// <summary>
    /// Fill from 0 to 1 while cooling down; for example, 1.5 s into a 6 s cooldown gives 0.25, and
    /// it reads 1 when ready.
    /// </summary>
    public float		cooldownRatio	{	get { return cooldownTime == 0 ? 1 : cooldownTimer / cooldownTime;	} }

    /// <summary>
    /// Restarts the countdown from zero, so a call in the middle of a cooldown replaces the old
    /// one. A time of 0 makes the ability ready at once.
    /// </summary>
    public void SetCooldownTime(float time)
    {
        cooldownTime  = time;
        cooldownTimer = 0;
    }

    /// <summary>
    /// Team 0 faces +x and team 1 faces -x. Directional shapes face the aim direction, but keep the
    /// given rotation when the distance is about zero.
    /// </summary>
    public Quaternion GetCurrentDir(int teamID, Quaternion rotation, Vector3 direction, float distance)
    {
        switch (area.form)
        {
            case SpecaArea.Form.Square:
            case SpecaArea.Form.Circle:
            case SpecaArea.Form.Torus:
            case SpecaArea.Form.Cross:
                if (area.directional)
                    return Mathf.Approximately(distance, 0) ? rotation : Quaternion.LookRotation(direction);
                // not directional: face the enemy side
                return Quaternion.LookRotation(teamID == 0 ? Vector3.right : Vector3.left);

            case SpecaArea.Form.EnemySide:
                return Quaternion.LookRotation(teamID == 0 ? Vector3.right : Vector3.left);

            case SpecaArea.Form.AllySide:
                return Quaternion.LookRotation(teamID == 0 ? Vector3.left : Vector3.right);

            default:
                return rotation;
        }
    }

    /// <summary>
    /// Lets the area centre slide at most freeRange around offset. With offset 5 and freeRange 2, a
    /// distance of 10 gives 7, and a distance of 4 gives 4.
    /// </summary>
    public float GetCurrentRange(float distance)
    {
        float v = Mathf.Clamp(distance - area.offset, -area.freeRange, area.freeRange);
        return area.offset + v;
    }

    /// <summary>
    /// Returns false on a destroyed or missing actor, using Unity's bool conversion. It also
    /// returns false for FilterType.None or any filter not handled below.
    /// </summary>
    static bool IsMatch(BattleActor caster, BattleActor target, FilterType filter)
    {
        if (!caster || !target) return false;

        // enemies carrying BuffSumizome cannot be targeted
        bool isAlly = caster.teamID == target.teamID;
        // This exclusion comes before the filter switch, so it holds for every filter, including
        // All.
        if (!isAlly && target.GetComponent<BuffSumizome>()) return false;

        switch (filter)
        {
            case FilterType.All:
                return target.isAlive;
            case FilterType.Self:
                return target.isAlive && target == caster;
            case FilterType.AllyParty:
                return isAlly && target.isAlive && (target as PartyBehaviour) != null;
            // In-base filters test !isDead instead of isAlive, and the dead filters below also
            // require the party to be in base.
            case FilterType.AllyInBase:
                return isAlly && !target.isDead && (target as PartyBehaviour) != null && (target as PartyBehaviour).isInBase;
            case FilterType.AllyOutpost:
                return isAlly && target.isAlive && (target as OutpostBehaviour) != null;
            case FilterType.AllyPartyAndSummon:
                return isAlly && target.isAlive && ((target as PartyBehaviour) != null || (target as CreatureBehaviour) != null);
            case FilterType.AllyPartyAndOutpost:
                return isAlly && target.isAlive && ((target as PartyBehaviour) != null || (target as OutpostBehaviour) != null);
            case FilterType.EnemyParty:
                return !isAlly && target.isAlive && (target as PartyBehaviour) != null;
            case FilterType.EnemyInBase:
                return !isAlly && !target.isDead && (target as PartyBehaviour) != null && (target as PartyBehaviour).isInBase;
            case FilterType.EnemyOutpost:
                return !isAlly && target.isAlive && (target as OutpostBehaviour) != null;
            case FilterType.EnemyPartyAndSummon:
                return !isAlly && target.isAlive && ((target as PartyBehaviour) != null || (target as CreatureBehaviour) != null);
            case FilterType.EnemyPartyAndOutpost:
                return !isAlly && target.isAlive && ((target as PartyBehaviour) != null || (target as OutpostBehaviour) != null);
            case FilterType.DeadAlly:
                return isAlly && target.isDead && (target as PartyBehaviour) != null && (target as PartyBehaviour).isInBase;
            case FilterType.DeadEnemy:
                return !isAlly && target.isDead && (target as PartyBehaviour) != null && (target as PartyBehaviour).isInBase;
        }

        return false;
    }

    /// <summary>
    /// Tests only the x and z of the local point, so height is ignored.
    /// </summary>
    static bool IsInRect(Vector3 point, Rect rect)
    {
        return rect.Contains(new Vector2(point.x, point.z));
    }

    /// <summary>
    /// delta is the cosine of half the cone angle. An angle of 90 gives about 0.707, which accepts
    /// points within 45 degrees of forward, and 360 gives -1, which accepts any direction. A point
    /// at zero length counts as forward, so it passes the angle test.
    /// </summary>
    static bool IsInCircle(Vector3 point, float outer, float inner, float delta)
    {
        float l = point.magnitude;
        Vector3 n = Mathf.Approximately(0, l) ? Vector3.forward : (point / l);
        float a = Vector3.Dot(Vector3.forward, n);
        return (inner <= l && l <= outer) && (a >= delta);
    }

    /// <summary>
    /// With team 0 the side is x &lt; 0 and with team 1 it is x &gt; 0. A point at exactly x = 0
    /// belongs to neither side.
    /// </summary>
    static bool IsInSideField(Vector3 point, int teamID)
    {
        return teamID == 0 ? point.x < 0 : point.x > 0;
    }

    /// <summary>
    /// Only parties count. A party qualifies when it is out of base and its squared distance from
    /// the world origin is above a fixed threshold.
    /// </summary>
    static bool IsInBattleField(PartyBehaviour party)
    {
        if (party == null)
            return false;

        return
            party.isInBase == false &&
            party.position.sqrMagnitude > 27.039997f;
    }

    public BattleActor[] FilterSpecaTargets(BattleActor caster, IEnumerable<BattleActor> actors, Quaternion	direction, float distance)
    {
        // A self-targeted music ability gathers every living musician party on the caster's team.
        // The caster comes first and the rest follow in partyID order, and the area shape is
        // ignored.
        if (filter == FilterType.Self && effectType == EffectType.Music)
        {
            // magic "symphony"
            return 
                actors.
                    Select(a => a as PartyBehaviour).
                    Where((p) => { return p && p.isAlive && p.teamID == caster.teamID && (p.leaderChar.isMusician || p.fellowChar.isMusician); }).
                    OrderBy((p) => { return p == caster ? 0 : 1 + p.partyID; }).
                    ToArray();
        }

        // inv rotates world offsets into the ability frame, where forward (+z) is the chosen
        // direction.
        Quaternion	inv		= Quaternion.Inverse(direction);
        Vector3		pivot	= caster.position;
        BattleActor[] r = null;

        switch (area.form)
        {
            case SpecaArea.Form.None:
            case SpecaArea.Form.All:
                r = actors.Where((BattleActor a) => { return IsMatch(caster, a, filter); }).ToArray();
                break;

            case SpecaArea.Form.Square:
            {
                // The rectangle is width_radius wide across x and height_angle deep along z,
                // centred distance units ahead of the caster.
                Rect	rect	= new Rect(-area.width_radius * 0.5f, -area.height_angle * 0.5f + distance, area.width_radius, area.height_angle);
                r = actors.Where((a) => { return IsMatch(caster, a, filter) && IsInRect(inv * (a.position - pivot), rect); }).ToArray();
            }
            break;

            case SpecaArea.Form.Circle:
            {
                // The circle is centred distance units ahead. Each point is shifted by that centre
                // before the radius and cone test.
                Vector3	center	= Vector3.forward * distance;
                float	wr		= area.width_radius;
                float	delta	= Mathf.Cos(area.height_angle * 0.5f * Mathf.Deg2Rad);
                r = actors.Where((a) => { return IsMatch(caster, a, filter) && IsInCircle(inv * (a.position - pivot) - center, wr, 0, delta); }).ToArray();
            }
            break;

            case SpecaArea.Form.Torus:
            {
                float	outer	= area.width_radius;
                // For a torus, offset acts as the inner radius and the ring is centred on the
                // caster, not at distance.
                float	inner	= area.offset;
                float	delta	= Mathf.Cos(area.height_angle * 0.5f * Mathf.Deg2Rad);
                r = actors.Where((a) => { return IsMatch(caster, a, filter) && IsInCircle(inv * (a.position - pivot), outer, inner, delta); }).ToArray();
            }
            break;

            case SpecaArea.Form.AllySide:
                r = actors.Where((a) => { return IsMatch(caster, a, filter) && IsInSideField(a.position, caster.teamID); }).ToArray();
                break;

            case SpecaArea.Form.EnemySide:
                // Passing 1 - teamID picks the other side when team IDs are 0 and 1.
                r = actors.Where((a) => { return IsMatch(caster, a, filter) && IsInSideField(a.position, 1 - caster.teamID); }).ToArray();
                break;

            case SpecaArea.Form.BattleField:
                r = actors.Where((a) => { return IsMatch(caster, a, filter) && IsInBattleField(a as PartyBehaviour); }).ToArray();
                break;

            case SpecaArea.Form.Cross:
            {
                Rect rect1  = new Rect(-area.width_radius * 0.5f, -area.height_angle * 0.5f + distance, area.width_radius, area.height_angle);
                // The second bar swaps width and depth, so the two rectangles cross at the same
                // centre.
                Rect rect2  = new Rect(-area.height_angle * 0.5f, -area.width_radius * 0.5f + distance, area.height_angle, area.width_radius);
                r = actors.Where((a) => { return IsMatch(caster, a, filter) && (IsInRect(inv * (a.position - pivot), rect1) || IsInRect(inv * (a.position - pivot), rect2)); }).ToArray();
            }
            break;

            default:
                return new BattleActor[0];
        }

        var match = r.Length;
        // Picks one match by battle time. At time 3.27 with 3 matches, floor(32.7) = 32, and 32 %
        // 3 = 2.
        if (isRandomTarget && match > 1)
            r = new BattleActor[]{r[Mathf.FloorToInt(BattleTime.time * 10)%match]};

        return r;
    }

    public IEnumerator GetAction(SpecaEffects.Params param)
    {
        // Looks up a public static method on SpecaEffects whose name equals specaEffect. It then
        // calls that method with this ability and param.
        var method = string.IsNullOrEmpty(specaEffect) ? null : typeof(SpecaEffects).GetMethod(specaEffect, BindingFlags.Public|BindingFlags.Static);
        // Falls back to SpecaEffects.None when the name is empty or no such method exists.
        return (method != null) ? (method.Invoke(null, new object[]{ this, param }) as IEnumerator) : SpecaEffects.None(this, param);
    }

    void Update()
    {
        // The timer advances only while a cooldown is set. Once it reaches cooldownTime, both
        // values return to zero and isReady becomes true.
        if (cooldownTime > 0)
        {
            cooldownTimer += BattleTime.deltaTime;
            if (cooldownTimer >= cooldownTime)
            {
                cooldownTime  = 0;
                cooldownTimer = 0;
            }
        }
    }
}
