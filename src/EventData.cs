/*
 * Serves a fixed table of event triggers, grouped by scenario and then by chapter, and hands out
 * new EventTrigger objects chosen by category and by the party members a caller passes in. Every
 * lookup goes through GetEvents, which checks the position, and then through GetEvent or
 * FindTriggers, which filter that chapter's entries. A caller that acts on a trigger passes it to
 * OpenFlag, which calls Used on it and notes its index in one static scratch record covering a
 * single chapter. OpenFlag also reports indices 0 to 9 to SaveData. IsFlagJustOpened reads that
 * record and ClearFlags resets it.
 */
using System;
using System.Linq;

/// <summary>
/// Every member is static or a nested type, so the whole program shares one copy of the table and
/// one scratch record. The table is only read after it is initialised. The only state that changes
/// at run time is the flags and key held in temporaryAchivement.
/// </summary>
public class EventData {
	/// <summary>
	/// Category codes that FindTriggers compares against each entry's id.category. Each of the four
	/// public Find and Aggregate methods passes exactly one of them. They are plain int constants,
	/// not an enum, so the comparison is a simple integer equality and the compiler does not check
	/// the value.
	/// </summary>
	class EventType {
		/// <summary>
		/// Passed by FindForMatching. It keeps only the first match in table order, so when several
		/// entries of this category fit the members, their order within the chapter decides which
		/// one is returned.
		/// </summary>
		public const int Matching = 0;
		/// <summary>
		/// Passed by AggregateForBattle. It returns every match, after one further ContactFriend
		/// check, instead of just the first.
		/// </summary>
		public const int Battle = 1;
		/// <summary>
		/// Passed by AggregateForWin. The filtering is the same as on the battle path; only this
		/// code differs.
		/// </summary>
		public const int Win = 2;
		/// <summary>
		/// Passed by AggregateForLose. The filtering is the same as on the battle and win paths.
		/// </summary>
		public const int Lose = 3;
	}

	/// <summary>
	/// Scratch record of which achievement slots have been opened, for one scenario and chapter at
	/// a time. It never holds flags for two chapters. Opening anything in another chapter first
	/// discards every earlier flag, so it can only answer questions about the chapter most recently
	/// opened.
	/// </summary>
	class Achivement {
		/// <summary>
		/// Together with chapter, this is the key the flags belong to. Both start at 0, so a fresh
		/// record already names scenario 0, chapter 0. All its flags start false, though, so
		/// IsOpened still returns false there until something is opened.
		/// </summary>
		public int scenario;
		/// <summary>
		/// The second half of the key. It is always compared together with scenario, never alone,
		/// so chapter 3 of scenario 0 and chapter 3 of scenario 1 count as different chapters and
		/// switching between them clears the flags.
		/// </summary>
		public int chapter;
		/// <summary>
		/// One slot per achievement index, 0 to 9. The length 10 is repeated as a literal in Clear,
		/// Open and IsOpened. The same 0 to 9 range appears in GetAchivementNum and OpenFlag.
		/// Resizing the array therefore means changing all of these together; a longer array alone
		/// would leave its extra slots unreachable, because every range test still stops at 9.
		/// </summary>
		public bool[] flags = new bool[10];

		/// <summary>
		/// Resets the flags but leaves scenario and chapter as they are. After Clear the record
		/// still names the same chapter, so a later Open for that chapter goes straight to setting
		/// its flag without clearing again.
		/// </summary>
		public void Clear() {
			// Walks the fixed count of 10 rather than flags.Length. This matches the array only
			// while both stay at 10.
			for(var i = 0; i < 10; ++i) {
				// Slots are set to false in place, so the flags field keeps referring to the same
				// array instance.
				this.flags[i] = false;
			}
		}
		/// <summary>
		/// Records that an index was reached in the given chapter. A change of chapter first wipes
		/// every flag and then adopts the new key, and only after that is the slot set. Example:
		/// Open(0, 0, 2) then Open(0, 1, 1) leaves just flag 1 set under key (0, 1). IsOpened(0, 0,
		/// 2) is then false, because both the key and the flag changed.
		/// </summary>
		public void Open(int scenario, int chapter, int index) {
			// Both parts of the key are compared. A matching scenario with a different chapter, or
			// the reverse, still counts as a switch and clears everything.
			if(this.scenario != scenario || this.chapter != chapter) {
				// Clear runs before the new key is stored and before the flag is set. No flag from
				// the previous chapter survives under the new key, and the new flag is not wiped
				// by this clear.
				this.Clear();
				// The key is replaced even when the index below turns out to be out of range.
				// Opening index 10 or 50 in a new chapter therefore still wipes the old flags
				// without setting a new one.
				this.scenario = scenario;
				this.chapter = chapter;
			}
			// Indices outside 0 to 9, such as the 10 and the 50 to 52 entries in the table, are
			// skipped here instead of raising IndexOutOfRangeException on the array.
			if(0 <= index && index < 10) {
				// Setting a slot that is already true changes nothing, so repeated opens of the
				// same index leave a single true slot.
				flags[index] = true;
			}
		}
		/// <summary>
		/// True only when the key matches the chapter last opened and the slot was set since the
		/// last Clear or switch of chapter. The range test comes before the array read, and
		/// &amp;&amp; short-circuits, so index -1 or 10 yields false instead of throwing.
		/// </summary>
		public bool IsOpened(int scenario, int chapter, int index) {
			return this.scenario == scenario && this.chapter == chapter && 0 <= index && index < 10 && flags[index];
		}
	}
	/// <summary>
	/// The one instance behind OpenFlag, IsFlagJustOpened and ClearFlags. Being static, it lasts
	/// for the whole process and is shared by every caller. Only one chapter's just-opened flags
	/// exist at any moment, and opening a trigger from another chapter wipes them.
	/// </summary>
	static Achivement temporaryAchivement = new Achivement();

	/// <summary>
	/// Zero-length result for positions outside the table. GetEvents never returns null, so the
	/// LINQ calls in its callers need no null check and simply produce empty results, a null from
	/// FirstOrDefault, or a count of 0. One instance can be reused, since a zero-length array has
	/// no elements anyone could change.
	/// </summary>
	static EventTrigger[] emptyTriggerList = new EventTrigger[0];
	/// <summary>
	/// A single array instance passed to every entry whose only condition is Auto. Since it is the
	/// same reference, a write into it would be seen by any entry that keeps that reference.
	/// Entries that need further conditions, such as Auto with Event01, build their own array
	/// instead.
	/// </summary>
	static EventTrigger.Condition[] triggerConditionAuto = new []{EventTrigger.Condition.Auto};
	/// <summary>
	/// Trigger table indexed as triggers[scenario][chapter][entry]. It has 9 scenarios with 8, 8,
	/// 3, 11, 6, 6, 5, 6 and 5 chapters. The first two constructor arguments of each entry equal
	/// the position of the array holding it. GetEvents finds entries by position alone, though, so
	/// an entry put in the wrong array is served for that array whatever its arguments say. Entry
	/// order also matters: FindForMatching keeps the first match, and the Aggregate methods return
	/// matches in table order.
	/// </summary>
	static EventTrigger[][][] triggers = new EventTrigger[][][] {
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(0, 0,  1,  0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0, 250, new []{EventTrigger.Condition.SameParty}),
				new EventTrigger(0, 0,  1,  1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(0, 0,  1,  2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(0, 0,  1,  3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack, EventTrigger.Condition.Event03},  EventTrigger.Target.EnemyHomebase),
				new EventTrigger(0, 0,  2,  4, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 0,  0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto)
			},
			new EventTrigger[]{
				new EventTrigger(0, 1,  1,  0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0, 250, new []{EventTrigger.Condition.SameParty}),
				new EventTrigger(0, 1,  1,  1, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, 0)},  0, 250, new []{EventTrigger.Condition.Spellcard}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(0, 1,  2,  2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 1,  0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(0, 1,  1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(0, 2,  1,  0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1), new PermanentCharID(CharType.Daiyousei, -1), new PermanentCharID(CharType.Cirno, -1)},  0, 250, triggerConditionAuto),
				new EventTrigger(0, 2,  1,  1, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 2,  2,  2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 2,  0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(0, 2,  1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(0, 3,  1,  0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(0, 3,  1,  1, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 3,  1,  2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyHomebase),
				new EventTrigger(0, 3,  1,  3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Meirin, -1)},  80, 160, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(0, 3,  1,  4, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 125, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 3,  2,  5, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)},  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 3,  0, 10, new PermanentCharID[0], 0, 0, triggerConditionAuto),
				new EventTrigger(0, 3,  1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(0, 4,  1,  0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(0, 4,  1,  1, new PermanentCharID[0],  80, 160, triggerConditionAuto),
				new EventTrigger(0, 4,  1,  2, new PermanentCharID[]{new PermanentCharID(CharType.Meirin, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 4,  1,  3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 80, 160, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 4,  1,  4, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(0, 4,  1,  5, new PermanentCharID[]{new PermanentCharID(CharType.Cirno, -1), new PermanentCharID(CharType.Daiyousei, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyHomebase),
				new EventTrigger(0, 4,  2,  6, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)},  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 4,  0, 10, new PermanentCharID[0], 0, 0, triggerConditionAuto),
				new EventTrigger(0, 4,  1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(0, 5,  1,  0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Remilia, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(0, 5,  1,  1, new PermanentCharID[]{new PermanentCharID(CharType.Sakuya, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 5,  1,  2, new PermanentCharID[]{new PermanentCharID(CharType.Rumia, -1), new PermanentCharID(CharType.Cirno, -1)}, 80, 160, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(0, 5,  1,  3, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, 0)}, 125, 250, new []{EventTrigger.Condition.Spellcard},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 5,  1,  4, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 5,  1,  5, new PermanentCharID[]{new PermanentCharID(CharType.Meirin, -1), new PermanentCharID(CharType.Sakuya, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(0, 5,  2,  6, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 5,  0, 10, new PermanentCharID[0], 0, 0, triggerConditionAuto),
				new EventTrigger(0, 5,  1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(0, 6,  1,  0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Remilia, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(0, 6,  1,  1, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1), new PermanentCharID(CharType.Sakuya, -1)}, 125, 250, new []{EventTrigger.Condition.SameParty}),
				new EventTrigger(0, 6,  1,  2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 80, 160, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(0, 6,  1,  3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 125, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 6,  1,  4, new PermanentCharID[]{new PermanentCharID(CharType.Cirno, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 6,  1,  5, new PermanentCharID[]{new PermanentCharID(CharType.Patchouli, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 6,  1,  6, new PermanentCharID[]{new PermanentCharID(CharType.Meirin, -1)}, 125, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(0, 6,  1,  7, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeated}),
				new EventTrigger(0, 6,  2,  8, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 6,  0, 10, new PermanentCharID[0], 0, 0, triggerConditionAuto),
				new EventTrigger(0, 6,  1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(0, 7,  2,  0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(0, 7,  0, 10, new PermanentCharID[0], 0, 0, triggerConditionAuto),
				new EventTrigger(0, 7,  1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(0, 7,  1, 51, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(0, 7,  1, 52, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(1, 0, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(1, 0, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Patchouli, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 0, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 0, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 0, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Remilia, -1)}, 125, 250, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(1, 0, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Koakuma, -1)}, 80, 160, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 0, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 125, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 0, 2, 7, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 0, 1,   50, new PermanentCharID[0], 	     0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(1, 0, 1,   51, new PermanentCharID[0], 	     0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(1, 1, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(1, 1, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Letty, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(1, 1, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 1, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 1, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 1, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Meirin, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 1, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Sakuya, -1)}, 125, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 1, 2, 7, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 1, 1,   50, new PermanentCharID[0], 	     0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(1, 1, 1,   51, new PermanentCharID[0], 	     0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(1, 2, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(1, 2, 1, 1, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Auto, EventTrigger.Condition.Event01}),
				new EventTrigger(1, 2, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Remilia, -1)}, 80, 160, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(1, 2, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Alice, -1)}, 0, 250, new []{EventTrigger.Condition.SameParty}),
				new EventTrigger(1, 2, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 2, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1), new PermanentCharID(CharType.Alice, -1)}, 125, 250, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(1, 2, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Cirno, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 2, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Koakuma, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 2, 1, 8, new PermanentCharID[0], 125, 250, new []{EventTrigger.Condition.Survive},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 2, 2, 9, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(1, 3, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(1, 3, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Remilia, -1)},  0, 250, new []{EventTrigger.Condition.Auto, EventTrigger.Condition.Event01}),
				new EventTrigger(1, 3, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 3, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 3, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Alice, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 3, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 3, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 3, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Patchouli, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty3),
				new EventTrigger(1, 3, 2, 8, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 3, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 3, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(1, 3, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(1, 3, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(1, 4, 1, 0, new PermanentCharID[0],  0, 250,  triggerConditionAuto),
				new EventTrigger(1, 4, 1, 1, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Auto, EventTrigger.Condition.Event01}),
				new EventTrigger(1, 4, 1, 2, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 4, 1, 3, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 4, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Remilia, -1)},  125, 250, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(1, 4, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)},  125, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 4, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Meirin, -1)},  0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 4, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)},  80, 160, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 4, 2, 8, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 4, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 4, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(1, 4, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(1, 5, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(1, 5, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Sakuya, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 5, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Ran, -1)}, 125, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 5, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Frandre, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 5, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 125, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 5, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Tyen, -1)}, 125, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 5, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 5, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Runasa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 5, 1, 8, new PermanentCharID[]{new PermanentCharID(CharType.Meruran, -1), new PermanentCharID(CharType.Ririka, -1)},  80, 160, new []{EventTrigger.Condition.Survive}),
				new EventTrigger(1, 5, 2, 9, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 5, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 5, 1,   50, new PermanentCharID[0],  	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(1, 5, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(1, 6, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(1, 6, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Yuyuko, -1), new PermanentCharID(CharType.Youmu, -1)},  0, 250, new []{EventTrigger.Condition.Auto, EventTrigger.Condition.Event01}),
				new EventTrigger(1, 6, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 6, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Youmu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 6, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Yuyuko, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 6, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Tyen, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 6, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(1, 6, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Frandre, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(1, 6, 1, 8, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1), new PermanentCharID(CharType.Alice, -1)}, 125, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Survive}),
				new EventTrigger(1, 6, 2, 9, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 6, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 6, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(1, 6, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(1, 7, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(1, 7, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(1, 7, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(1, 7, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(1, 7, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(2, 0, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(2, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(2, 0, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(2, 0, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(2, 0, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(2, 1, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(2, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(2, 1, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(2, 1, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(2, 1, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(2, 2, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(2, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(2, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(3, 0, 1, 0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(3, 0, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 0, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 0, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 0, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 125, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 0, 2, 5, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 0, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 0, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 1, 1, 0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 1, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Youmu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 1, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Ayaya, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 1, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Hatate, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 1, 2, 4, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 1, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 1, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 2, 1, 0, new PermanentCharID[]{new PermanentCharID(CharType.Patchouli, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 2, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Yuyuko, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty3),
				new EventTrigger(3, 2, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Lilywhite, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 2, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Letty, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 2, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Daiyousei, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 2, 2, 5, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 2, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(3, 2, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 3, 1, 0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(3, 3, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 3, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 3, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Frandre, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 3, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 80, 160, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 3, 2, 5, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 3, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 3, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 3, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 4, 1, 0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(3, 4, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 4, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 4, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Keine, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 4, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Mokou, -1)}, 80, 160, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 4, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Hatate, -1), new PermanentCharID(CharType.Ayaya, -1)}, 125, 250, triggerConditionAuto, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 4, 2, 6, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 4, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 4, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(3, 4, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 5, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(3, 5, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 5, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Ayaya, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 5, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Alice, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 5, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 5, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Suika, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 5, 1, 6, new PermanentCharID[0], 125, 250, triggerConditionAuto, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 5, 2, 7, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 5, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 5, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 5, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 6, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(3, 6, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 6, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Ayaya, -1)}, 125, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 6, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Hatate, -1)}, 125, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 6, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Sakuya, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 6, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Komachi, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty3),
				new EventTrigger(3, 6, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Mokou, -1)}, 80, 160, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 6, 2, 7, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 6, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 6, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 7, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(3, 7, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 7, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Eiki, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 7, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Ayaya, -1), new PermanentCharID(CharType.Hatate, -1)},  80, 160, new []{EventTrigger.Condition.Attack, EventTrigger.Condition.SameParty},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 7, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Yuuka, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty1),
				new EventTrigger(3, 7, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Mokou, -1)}, 80, 160, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 7, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Keine, -1)}, 125, 250, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(3, 7, 2, 7, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 7, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 7, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 7, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(3, 7, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 8, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 8, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 8, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 8, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(3, 8, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3, 9, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3, 9, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3, 9, 1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3, 9, 1, 51, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(3, 9, 1, 52, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(3,10, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(3,10, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3,10, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Yukari, -1), new PermanentCharID(CharType.Ran, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3,10, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Yuyuko, -1), new PermanentCharID(CharType.Youmu, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3,10, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3,10, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Kaguya, -1), new PermanentCharID(CharType.Eirin, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(3,10, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Kaguya, -1), new PermanentCharID(CharType.Eirin, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3,10, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Udonge, -1), new PermanentCharID(CharType.Tewi, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3,10, 1, 8, new PermanentCharID[]{new PermanentCharID(CharType.Remilia, -1), new PermanentCharID(CharType.Sakuya, -1)},  0, 250, new []{EventTrigger.Condition.SameParty, EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(3,10, 2, 9, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(3,10, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(3,10, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(3,10, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(3,10, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(4, 0, 1, 0, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1), new PermanentCharID(CharType.Marisa, -1)}, 0, 250, triggerConditionAuto),
				new EventTrigger(4, 0, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 80, 160, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 0, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 80, 160, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 0, 2, 3, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(4, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(4, 0, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(4, 1, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(4, 1, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 1, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 1, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Letty, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 1, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Yuuka, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 1, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Lilywhite, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 1, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Cirno, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 1, 2, 7, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(4, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(4, 1, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(4, 1, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(4, 2, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(4, 2, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 2, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 2, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 2, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Tyen, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 2, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Alice, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 2, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Medicine, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 2, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Suika, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 2, 1, 8, new PermanentCharID[]{new PermanentCharID(CharType.Mystia, -1)}, 80, 160, new []{EventTrigger.Condition.Attack},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 2, 2, 9, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(4, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(4, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(4, 2, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(4, 3, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(4, 3, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 3, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 3, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 3, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Nitori, -1)}, 80, 160, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 3, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Cirno, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 3, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Ayaya, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty3),
				new EventTrigger(4, 3, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Hina, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(4, 3, 1, 8, new PermanentCharID[]{new PermanentCharID(CharType.Suika, -1)}, 125, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 3, 2, 9, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(4, 3, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(4, 3, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(4, 3, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(4, 3, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(4, 4, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(4, 4, 1, 1, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 4, 1, 2, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat, EventTrigger.Condition.Event02},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 4, 1, 3, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat, EventTrigger.Condition.Event03},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 4, 1, 4, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat, EventTrigger.Condition.Event04},  EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 4, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 4, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Kanako, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 4, 1, 7, new PermanentCharID[]{new PermanentCharID(CharType.Suwako, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(4, 4, 1, 8, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 125, 250, triggerConditionAuto),
				new EventTrigger(4, 4, 2, 9, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(4, 4, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(4, 4, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(4, 4, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(4, 5, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(4, 5, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(4, 5, 1, 50, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(4, 5, 1, 51, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3),//前スペルカード
				new EventTrigger(4, 5, 1, 52, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(5, 0, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(5, 0, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Daiyousei, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(5, 0, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Nitori, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 0, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Wriggle, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 0, 1, 4, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty3),
				new EventTrigger(5, 0, 2, 5, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(5, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(5, 0, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(5, 0, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(5, 1, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(5, 1, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Suika, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 1, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Meirin, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 1, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Yamame, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(5, 1, 1, 4, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty3),
				new EventTrigger(5, 1, 1, 5, new PermanentCharID[0],  125, 250, triggerConditionAuto),
				new EventTrigger(5, 1, 2, 6, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(5, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(5, 1, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(5, 1, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(5, 2, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(5, 2, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Tyen, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 2, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Mokou, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 2, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Kanako, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(5, 2, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Yuugi, -1)}, 0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(5, 2, 1, 5, new PermanentCharID[0],  0, 250, new []{EventTrigger.Condition.Defeat}, EventTrigger.Target.EnemyParty3),
				new EventTrigger(5, 2, 2, 6, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(5, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(5, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(5, 2, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(5, 3, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(5, 3, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Akyuu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 3, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Orin, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 3, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 125, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 3, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Sanae, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 3, 2, 5, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(5, 3, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(5, 3, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(5, 3, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(5, 3, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(5, 4, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(5, 4, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Akyuu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 4, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Orin, -1)}, 80, 160, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 4, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Reimu, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 4, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 4, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Okuu, -1)}, 0, 250, new []{EventTrigger.Condition.Spellcard}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 4, 1, 6, new PermanentCharID[]{new PermanentCharID(CharType.Frandre, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(5, 4, 2, 7, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(5, 4, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(5, 4, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(5, 5, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(5, 5, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(5, 5, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(5, 5, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(5, 5, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(6, 0, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(6, 0, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(6, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(6, 0, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(6, 0, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(6, 0, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(6, 1, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(6, 1, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(6, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(6, 1, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(6, 1, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(6, 1, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(6, 2, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(6, 2, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(6, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(6, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(6, 2, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(6, 2, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(6, 3, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(6, 3, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(6, 3, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(6, 3, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(6, 3, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(6, 3, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(6, 4, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(6, 4, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(6, 4, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(6, 4, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(6, 4, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(6, 4, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(7, 0, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(7, 0, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Marisa, -1)}, 125, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(7, 0, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Tyen, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(7, 0, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Yuugi, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(7, 0, 2, 4, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(7, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(7, 0, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(7, 0, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(7, 1, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(7, 1, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Koishi, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(7, 1, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Koishi, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(7, 1, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Koishi, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty3),
				new EventTrigger(7, 1, 2, 4, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(7, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(7, 1, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(7, 1, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(7, 1, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(7, 2, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(7, 2, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Kogasa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(7, 2, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Ichirin, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(7, 2, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Murasa, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(7, 2, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Nazrin, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty1),
				new EventTrigger(7, 2, 2, 5, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(7, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(7, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(7, 2, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(7, 3, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(7, 3, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Nazrin, -1), new PermanentCharID(CharType.Shou, -1)}, 125, 250, triggerConditionAuto),
				new EventTrigger(7, 3, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Hijiri, -1)}, 80, 160, triggerConditionAuto),
				new EventTrigger(7, 3, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Murasa, -1), new PermanentCharID(CharType.Ichirin, -1)}, 125, 250, triggerConditionAuto),
				new EventTrigger(7, 3, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Koishi, -1)}, 0, 250, new []{EventTrigger.Condition.Attack}, EventTrigger.Target.EnemyParty2),
				new EventTrigger(7, 3, 2, 5, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(7, 3, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(7, 3, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(7, 3, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(7, 3, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(7, 4, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(7, 4, 1, 1, new PermanentCharID[]{new PermanentCharID(CharType.Nue, -1), new PermanentCharID(CharType.Hijiri, -1)},  0, 250, triggerConditionAuto),
				new EventTrigger(7, 4, 1, 2, new PermanentCharID[]{new PermanentCharID(CharType.Hijiri, -1)}, 125, 250, triggerConditionAuto),
				new EventTrigger(7, 4, 1, 3, new PermanentCharID[]{new PermanentCharID(CharType.Nazrin, -1), new PermanentCharID(CharType.Sanae, -1)},  0, 250, triggerConditionAuto),
				new EventTrigger(7, 4, 1, 4, new PermanentCharID[]{new PermanentCharID(CharType.Murasa, -1), new PermanentCharID(CharType.Ichirin, -1)}, 125, 250, triggerConditionAuto),
				new EventTrigger(7, 4, 1, 5, new PermanentCharID[]{new PermanentCharID(CharType.Shou, -1)}, 125, 250, triggerConditionAuto),
				new EventTrigger(7, 4, 2, 6, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(7, 4, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(7, 4, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(7, 4, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(7, 4, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(7, 5, 2, 0, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(7, 5, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(7, 5, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(7, 5, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(7, 5, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			}
		},
		new EventTrigger[][]{
			new EventTrigger[]{
				new EventTrigger(8, 0, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(8, 0, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(8, 0, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(8, 0, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(8, 0, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(8, 0, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(8, 1, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(8, 1, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(8, 1, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(8, 1, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(8, 2, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(8, 2, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(8, 2, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(8, 2, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(8, 2, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(8, 2, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(8, 3, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(8, 3, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(8, 3, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(8, 3, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(8, 3, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(8, 3, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			},
			new EventTrigger[]{
				new EventTrigger(8, 4, 1, 0, new PermanentCharID[0],  0, 250, triggerConditionAuto),
				new EventTrigger(8, 4, 2, 1, new PermanentCharID[0],  0,   0, new []{EventTrigger.Condition.Win}),
				new EventTrigger(8, 4, 0, 10, new PermanentCharID[0],  0,   0, triggerConditionAuto),
				new EventTrigger(8, 4, 1,   50, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty2),//前スペルカード
				new EventTrigger(8, 4, 1,   51, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty1),//前スペルカード
				new EventTrigger(8, 4, 1,   52, new PermanentCharID[0], 	      0, 250, new []{EventTrigger.Condition.PreSpellcardEnemy}, EventTrigger.Target.EnemyParty3)//前スペルカード
			}
		}
	};

	/// <summary>
	/// Position lookup that every other query in this class goes through. It returns the table's
	/// own inner array, not a copy, and the callers here only read it through LINQ. A negative or
	/// too large scenario or chapter gives the shared empty array. Example: scenario 2 holds 3
	/// chapters, so GetEvents(2, 3) fails the chapter test, and GetEvents(9, 0) fails the scenario
	/// test because scenarios run 0 to 8.
	/// </summary>
	static EventTrigger[] GetEvents(int scenario, int chapter) {
		// The scenario tests come first, and || short-circuits, so triggers[scenario] is only read
		// with a valid index. Chapter is then checked against that scenario's own length, for
		// example 8 for scenario 0 and 11 for scenario 3, because chapter counts differ per
		// scenario.
		if(scenario < 0 || triggers.Length <= scenario || chapter < 0 || triggers[scenario].Length <= chapter) {
			// Returning the empty array instead of throwing means an unknown chapter behaves in a
			// defined way for each caller. GetAchivementNum reports 0, FindTrigger and
			// FindForMatching report null, and the three Aggregate methods return empty arrays.
			return emptyTriggerList;
		}

		// Entries come back in table order. That order later decides which entry FindForMatching
		// picks and the order of the Aggregate results.
		return triggers[scenario][chapter];
	}

	/// <summary>
	/// Finds one entry of a chapter by its id.index. It scans in table order and returns the first
	/// match, or null when the position is out of range or the chapter has no such index. It
	/// returns the table's own instance, which is why it is private and only reaches callers
	/// through FindTrigger, which wraps it in a new object.
	/// </summary>
	static EventTrigger GetEvent(int scenario, int chapter, int index) {
		// FirstOrDefault stops at the first hit. If two entries in a chapter shared an index, the
		// later one could never be found this way.
		return GetEvents(scenario, chapter).Where(p => p.id.index == index).FirstOrDefault();
	}

	/// <summary>
	/// Counts a chapter's achievement slots as the entries whose id.index lies in 0 to 9, the same
	/// range that Achivement and OpenFlag treat as achievements. Index 10 and 50 to 52 entries are
	/// left out. Example: scenario 0 chapter 0 has indices 0, 1, 2, 3, 4 and 10, giving 5. Scenario
	/// 0 chapter 7 has 0, 10, 50, 51 and 52, giving 1. A position outside the table gives 0.
	/// </summary>
	public static int GetAchivementNum(int scenario, int chapter) {
		// This counts entries, not distinct indices. Two entries sharing an index below 10 would
		// each add one.
		return GetEvents(scenario, chapter).Count(p => 0<= p.id.index && p.id.index < 10);
	}

	/// <summary>
	/// Public lookup of one trigger by scenario, chapter and index, all 0-based. The caller gets a
	/// new EventTrigger built from the table entry, never the table's own instance. Null means no
	/// such entry, and also covers any scenario or chapter outside the table.
	/// </summary>
	public static EventTrigger FindTrigger(int scenario, int chapter, int index) {
		// The table's own entry is held only long enough to be checked and wrapped.
		var origin = GetEvent(scenario, chapter, index);
		// GetEvent gives null both for an unknown index and for a position outside the table, so a
		// caller cannot tell the two cases apart from this result.
		if(origin != null) {
			// A new object is built on each call, so two calls with the same arguments return two
			// distinct objects.
			return new EventTrigger(origin);
		}
		return null;
	}
	/// <summary>
	/// Shared filter behind FindForMatching and the three Aggregate methods. An entry passes when
	/// its id.category equals the given code and IsJoinAllMembers accepts the member list. If its
	/// conditions contain SameParty, IsSameParty must accept the list as well. Entries that pass
	/// are rebuilt as new EventTrigger objects, in table order. The local named triggers hides the
	/// static table field inside this method only; GetEvents still reads the field.
	/// </summary>
	static EventTrigger[] FindTriggers(int scenario, int chapter, int category, CharStatus[] member) {
		// The SameParty part is written as "without the condition, or passing IsSameParty", so
		// entries lacking SameParty never call IsSameParty. && short-circuits, so IsSameParty runs
		// only after the category and membership tests pass. Where is lazy, and nothing is
		// evaluated until ToArray below.
		var triggers = GetEvents(scenario, chapter).Where(p => p.id.category == category && p.IsJoinAllMembers(member) && (!p.conditions.Contains(EventTrigger.Condition.SameParty) || p.IsSameParty(member)));
		// ToArray runs the query once. The result is a new array of new objects, and it is empty
		// rather than null when nothing passes.
		return triggers.Select(p => new EventTrigger(p)).ToArray();
	}
	/// <summary>
	/// Returns the first Matching trigger that passes FindTriggers for this chapter and these
	/// members, or null when none does. Only the entry listed earliest in the table is kept; any
	/// further matches are dropped.
	/// </summary>
	public static EventTrigger FindForMatching(int scenario, int chapter, CharStatus[] member) {
		// EventType.Matching is 0, so only entries whose id.category is 0 are considered.
		var triggers = FindTriggers(scenario, chapter, EventType.Matching, member);
		// An empty result gives null. Otherwise the caller gets element 0, which is the matching
		// entry listed first in the table.
		return (triggers != null && triggers.Length > 0) ? triggers[0] : null;
	}
	/// <summary>
	/// Returns every Battle trigger that passes FindTriggers. Entries whose conditions contain
	/// ContactFriend must also pass IsDifferenceParty. Unlike the SameParty test, this check runs
	/// on the objects FindTriggers has already built, with the same member array. The result keeps
	/// table order and may be empty but never null, since it comes from ToArray.
	/// </summary>
	public static EventTrigger[] AggregateForBattle(int scenario, int chapter, CharStatus[] member) {
		// EventType.Battle is 1, so only category 1 entries reach the ContactFriend filter.
		var triggers = FindTriggers(scenario, chapter, EventType.Battle, member);
		// Same "without the condition, or passing the check" pattern: entries without
		// ContactFriend pass untouched, and those with it must pass IsDifferenceParty.
		return triggers.Where(p => !p.conditions.Contains(EventTrigger.Condition.ContactFriend) || p.IsDifferenceParty(member)).ToArray();
	}
	/// <summary>
	/// Win counterpart of AggregateForBattle, with the same two-stage filtering. Only the category
	/// code differs.
	/// </summary>
	public static EventTrigger[] AggregateForWin(int scenario, int chapter, CharStatus[] member) {
		// EventType.Win is 2, so only category 2 entries are considered.
		var triggers = FindTriggers(scenario, chapter, EventType.Win, member);
		// This filter is identical in all three Aggregate methods, so a change to ContactFriend
		// handling has to be made in each of them.
		return triggers.Where(p => !p.conditions.Contains(EventTrigger.Condition.ContactFriend) || p.IsDifferenceParty(member)).ToArray();
	}
	/// <summary>
	/// Lose counterpart of AggregateForBattle, with the same two-stage filtering. It returns an
	/// empty array, not null, when no entry passes.
	/// </summary>
	public static EventTrigger[] AggregateForLose(int scenario, int chapter, CharStatus[] member) {
		// EventType.Lose is 3, so only category 3 entries are considered.
		var triggers = FindTriggers(scenario, chapter, EventType.Lose, member);
		// Same ContactFriend filter as in the battle and win methods.
		return triggers.Where(p => !p.conditions.Contains(EventTrigger.Condition.ContactFriend) || p.IsDifferenceParty(member)).ToArray();
	}

	/// <summary>
	/// Clears the just-opened flags but keeps the record's scenario and chapter. IsFlagJustOpened
	/// then answers false for every index until OpenFlag sets one again. Nothing already reported
	/// to SaveData is affected by this.
	/// </summary>
	public static void ClearFlags() {
		// Only the flags of the shared record change; its key stays the same.
		temporaryAchivement.Clear();
	}
	/// <summary>
	/// Marks a trigger as acted on. It calls Used on the trigger, notes its index in the scratch
	/// record, and for indices 0 to 9 also calls SaveData.OpenAchivement. SaveData receives
	/// scenario, chapter and index each shifted up by one. Example: a trigger with id (1, 2, 3)
	/// leads to SaveData.OpenAchivement(2, 3, 4, true). Index 10 or 50 reaches only the scratch
	/// record, where Open ignores the slot but can still switch chapters.
	/// </summary>
	public static void OpenFlag(EventTrigger trigger) {
		// Used is called on the object passed in. When that object came from the public Find or
		// Aggregate methods, it is a new instance, not the table entry.
		trigger.Used();
		// This runs for every index. A trigger from another chapter therefore wipes the previous
		// chapter's flags even when its own index is out of range and sets nothing.
		temporaryAchivement.Open(trigger.id.scenario, trigger.id.chapter, trigger.id.index);
		// Same 0 to 9 range as Achivement and GetAchivementNum, so only entries counted as
		// achievements are reported to SaveData.
		if(0 <= trigger.id.index && trigger.id.index < 10) {
			// Everything in this class is 0-based, but SaveData gets 1-based numbers: scenario 0,
			// chapter 0, index 0 arrives there as 1, 1, 1.
			SaveData.OpenAchivement(trigger.id.scenario + 1, trigger.id.chapter + 1, trigger.id.index + 1, true);
		}
	}
	/// <summary>
	/// Asks whether OpenFlag has set this index since the last ClearFlags or switch of chapter. It
	/// takes 0-based values like the table, not the 1-based ones sent to SaveData. It answers false
	/// for any chapter other than the one opened most recently, and for indices outside 0 to 9.
	/// </summary>
	public static bool IsFlagJustOpened(int scenario, int chapter, int index) {
		// Reads the single shared record, so the answer depends on every OpenFlag and ClearFlags
		// call made so far, from any caller.
		return temporaryAchivement.IsOpened(scenario, chapter, index);
	}
}
