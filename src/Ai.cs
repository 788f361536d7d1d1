/*
 * Runs one computer-controlled unit's turn logic. It keeps a hate ranking of characters that is
 * filled by proximity scans, movement, damage, healing and hatred messages, and it wakes nearby
 * units when the first target appears. Scan prunes the ranking and re-sorts it, Select picks a
 * skill and target grid from it, and the Execute coroutine moves or casts until a move completes,
 * then ends the turn. The pause counter is shared by every instance, and Dispose detaches the
 * message listeners registered in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using SuperConfig;
using LegendWarProConfigCenter;

public class Ai : IDisposable
{
	/// <summary>
	/// One ranking entry: x is the ranked character and y its accumulated hate; equality and
	/// hashing use both.
	/// </summary>
	public class Rank
	{

		public Character x;

		public int y;

		public Rank()
		{

		}

		public Rank(Character x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public Rank(Rank copy)
		{
			this.x = copy.x;
			this.y = copy.y;
		}

		public override string ToString()
		{
			return $"({x},{y})";
		}

		public override bool Equals(object obj)
		{
			Rank r = obj as Rank;
			if (r == null)
				return false;

			return x.Equals(r.x) && y.Equals(r.y);
		}

		public override int GetHashCode()
		{
			int num = 1502939027;
			num = ( num * -1521134295 ) + EqualityComparer<Character>.Default.GetHashCode(this.x);
			return ( num * -1521134295 ) + this.y.GetHashCode();
		}
	}

	/// <summary>
	/// Nesting counter: each Pause = true must be matched by a Pause = false before AI turns
	/// resume; decrements stop at zero.
	/// </summary>
	private static int pauseCount = 0;

	public static bool Pause
	{
		get
		{
			return pauseCount > 0;
		}
		set
		{
			if (value)
			{
				pauseCount++;
			}
			else
			{
				if (pauseCount > 0)
					pauseCount--;
			}
		}
	}

	/// <summary>
	/// Clears every outstanding pause at once, whatever the nesting depth.
	/// </summary>
	public static void Reset()
	{
		pauseCount = 0;
	}

	private readonly Character character;
	private readonly c_Ai config;

	/// <summary>
	/// Hate ranking; Sort leaves it in priority order, and Select walks it front to back.
	/// </summary>
	readonly List<Rank> targetList = new List<Rank>();
	List<CharacterUnit> stranger = new List<CharacterUnit>();
	bool forceAwake;
	/// <summary>
	/// Rounds spent dormant, counted toward config.wake_round.
	/// </summary>
	int rdRecd;

	/// <summary>
	/// Both statics use -1 as a "not loaded yet" mark and are read from c_Parameters once by the
	/// first constructor; _rankChange stores rank_change + 1 as a multiplier.
	/// </summary>
	static float _rankChange = -1;
	bool firstTarget = true;

	static int _initHate = -1;


	/// <summary>
	/// True when forced awake or when any character is ranked; setting it changes only the forced
	/// flag.
	/// </summary>
	public bool Awake
	{
		get
		{
			if (forceAwake)
				return true;

			return targetList.Count > 0;
		}
		set
		{
			forceAwake = value;
		}
	}

	public bool Executing { get; private set; }
	/// <summary>
	/// Builds a fresh list on every call, in the ranking's current order.
	/// </summary>
	public List<Character> HateList
	{
		get
		{
			List<Character> list = new List<Character>();
			foreach (var rank in targetList)
			{
				list.Add(rank.x);
			}
			return list;
		}
	}

	public Ai(Character character, LegendWarProConfigCenter.c_Ai config)
	{
		if (_initHate < 0)
		{
			_initHate = ConfigDataBase<c_Parameters>.First.init_hate;
		}
		if (_rankChange < 0)
		{
			_rankChange = ConfigDataBase<c_Parameters>.First.rank_change + 1;
		}
		this.character = character;
		this.config = config;
		MessengerBulider mb = new MessengerBulider(this);
		mb.AddListener<CharacterUnit>(MSG_Character.Move, OnCharacterMove);
		// When an opposing healer heals an opposing character this unit already ranks, the healer
		// gains hate equal to heal × the healed one's hate share × therapy_hate_mul. For example,
		// 200 healed at a 0.25 share with a multiplier of 2 adds 100.
		mb.AddListener<Treat>(MSG_Character.OnTreat, treat =>
		{
			if (!Awake || treat.source == null) return;
			if (treat.source.CharacterCamp != character.CharacterCamp &&
			    treat.target.CharacterCamp != character.CharacterCamp &&
			    config.care.HasFlag(e_TargetSelect.Enemy))
			{
				if (!targetList.Exists(xy => xy.x == treat.target))
					return;
				AddHatred(treat.source, (int) (treat.value * GetHatePercent(treat.target) * config.therapy_hate_mul));
			}
		});
		mb.AddListener<Character, int>(MSG_Character.Hatred, AddHatred);
		// Counts only rounds spent dormant while uncontrolled; after wake_round of them the unit
		// is forced awake and rouses its neighbours. A wake_round of 0 or less disables this.
		mb.AddListener<int>(MSG_Rounder.OnRound, r=>
		{
			if (character.Unit == null || character.Unit.CanControl || Awake) return;
			rdRecd++;
			if(config.wake_round > 0 && rdRecd >= config.wake_round)
			{
				forceAwake = true;
				OnAwake();
			}
		});
	}
	bool dispose;
	bool _isDisposed;

	protected virtual void Dispose(bool disposing)
	{
		if (!_isDisposed)
		{
			// Blocks Scan and OnAwake from doing further work on this instance.
			dispose = true;
			MessengerBulider.DisposeWith(this, MessengerMode.DONT_REQUIRE_LISTENER);
		}
		_isDisposed = true;
	}
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	~Ai()
	{
		Dispose(false);
	}

	/// <summary>
	/// Returns the character's share of all ranked hate, for example 30 of 120 → 0.25. It returns 0
	/// when the character is unranked or the total is not positive.
	/// </summary>
	float GetHatePercent(Character cha)
	{
		Rank target = targetList.Find(xy => xy.x == cha);
		if (target == null) return 0;
		float total = targetList.Sum(xy => xy.y);
		if (total <= 0) return 0;
		return target.y / total;
	}

	/// <summary>
	/// Only opposing characters are tracked, and only if config.care includes Enemy. A new entry
	/// starts at the given hate, not _initHate, and negative amounts lower an existing score.
	/// </summary>
	public void AddHatred(Character cha, int hate)
	{
		if (cha.CharacterCamp != character.CharacterCamp && config.care.HasFlag(e_TargetSelect.Enemy))
		{
			Rank target = targetList.Find(xy => xy.x == cha);
			if (target == null)
			{
				target = new Rank(cha, hate);
				targetList.Add(target);
			}
			else
			{
				target.y += hate;
			}
		}
	}

	/// <summary>
	/// Unranked attackers start at _initHate before the damage hate is added.
	/// </summary>
	public void OnDamage(Damage dmg)
	{
		Character dmgSourceCha = dmg.source;
		if(dmgSourceCha == null || dmgSourceCha.IsDead) return;
		if (dmgSourceCha.CharacterCamp != character.CharacterCamp && config.care.HasFlag(e_TargetSelect.Enemy))
		{
			Rank target = targetList.Find(xy => xy.x == dmgSourceCha);
			if (target == null)
			{
				target = new Rank(dmgSourceCha, _initHate);
				targetList.Add(target);
			}
			// Damage × damage_hate_mul is truncated before it is multiplied by hateRate: 50 × 1.5
			// → 75, × 2 → 150. HatePipe may hand parts to other characters through the parallel
			// lists tars and hs, and its return value is what the attacker keeps.
			int hatePower = (int)((int)(dmg.damage * config.damage_hate_mul) * dmg.hateRate);
			hatePower = dmgSourceCha.stateContainer.HatePipe(hatePower, out List<Character> tars, out List<int> hs);
			for (int i = 0; i < tars.Count; i++)
			{
				AddHatred(tars[i], hs[i]);
			}
			target.y += hatePower;
		}
	}

	public void Scan()
	{
		if (dispose || character.Unit == null) return;
		// RemoveAt(i--) re-checks the same index after a removal, so adjacent stale entries are
		// not skipped.
		for (int i = 0; i < targetList.Count; i++)
		{
			if (targetList[i].x == null || targetList[i].x.IsDead ||
			    targetList[i].x.Unit == null || targetList[i].x.Unit.Blow == null)
				targetList.RemoveAt(i--);
		}
		List<CharacterUnit> unitsList = new List<CharacterUnit>();
		foreach (var cu in CharacterUnit.units)
		{
			if (cu.Blow == null || cu.Cha == character) continue;
			// Forced units consider every placed unit on the board; otherwise only those within
			// alert_range.
			if (forceAwake)
			{
				unitsList.Add(cu);
				continue;
			}
			
			if (StageGrid.Distance(cu.Blow, character.Unit.Blow) <= config.alert_range)
			{
				unitsList.Add(cu);
			}
		}
		foreach (var cu in unitsList)
		{
			if (cu == null || cu.Cha.IsDead) continue;
			if (!Character.CheckCamp(config.care, character, cu.Cha)) continue;
			if (targetList.Exists(xy => xy.x == cu.Cha)) continue;
			targetList.Add(new Rank(cu.Cha, _initHate));
			// Only the first new target of an uncontrolled unit grants half the world MaxAp to Np
			// and refreshes turn order, with OnAwake run after the refresh finishes.
			if (firstTarget && !character.Unit.CanControl)
			{
				firstTarget = false;
				character.Np += (int)Property.worldPropertys[e_GameProperty.MaxAp] / 2;
				SuperTimer.CoroutineStart(OrderManager.Instance.Refresh(), this, OnAwake);
			}
		}
		Sort(targetList);
	}

	/// <summary>
	/// Same detection as Scan, triggered by a single unit's move; it does not re-sort the ranking.
	/// </summary>
	void OnCharacterMove(CharacterUnit cu)
	{
		if (character.Unit == null || character.Unit.Blow == null ||
			cu.Blow == null || cu.Cha == character)
			return;
		if(!forceAwake && StageGrid.Distance(character.Unit.Blow, cu.Blow) > config.alert_range)
			return;
		if (!Character.CheckCamp(config.care, character, cu.Cha)) return;
		if (targetList.Exists(xy => xy.x == cu.Cha)) return;
		targetList.Add(new Rank(cu.Cha, _initHate));

		if (firstTarget && !character.Unit.CanControl)
		{
			firstTarget = false;
			character.Np += (int)Property.worldPropertys[e_GameProperty.MaxAp] / 2;
			SuperTimer.CoroutineStart(OrderManager.Instance.Refresh(), this, OnAwake);
		}
	}

	/// <summary>
	/// Forces every other placed unit within call_range that is not yet awake to wake, and each
	/// woken unit spreads the call from its own position. The chain terminates because forceAwake
	/// is set before the recursive call, so awake units are skipped.
	/// </summary>
	void OnAwake()
	{
		if (dispose || character.Unit == null || character.Unit.Blow == null || character.Unit.CanControl) return;
		if (forceAwake)
			Scan();
		foreach (var cu in CharacterUnit.units)
		{
			if (cu.Cha == character || cu.Blow == null || StageGrid.Distance(character.Unit.Blow, cu.Blow) > config.call_range ||
			    cu.ai.Awake) continue;
			cu.ai.forceAwake = true;
			cu.ai.OnAwake();
		}
	}

	/// <summary>
	/// Orders by weighted hate, but lets the nearest character jump to the front when the top score
	/// is below nearest score × _rankChange. For example, with rank_change 0.5 the factor is 1.5,
	/// so top 120 &lt; nearest 100 × 1.5 → the nearest one leads.
	/// </summary>
	void Sort(List<Rank> list)
	{
		if (list.Count <= 0) return;
		list.Sort((l, r) =>
		{
			var lu = l.x.Unit;
			var ru = r.x.Unit;
			var lb = character.Unit.Blow;
			var rb = character.Unit.Blow;
			var ducLeft = StageGrid.Distance(lb, lu.Blow);
			var ducRight = StageGrid.Distance(rb, ru.Blow);
			if (ducLeft < ducRight) return -1;
			if (ducLeft > ducRight) return 1;
			return 0;
		});	//由近及远排列的
		var nearest = list[0];	//最近的元素

		list.Sort((l, r) =>
		{
			var lCha = l.x;
			var rCha = r.x;
			var lMul = GetMul(character, lCha) * lCha.stateContainer.HateMul();
			var rMul = GetMul(character, rCha) * rCha.stateContainer.HateMul();
			if (l.y * lMul > r.y * rMul) return -1;
			if (l.y * lMul < r.y * rMul) return 1;
			return 0;
		});
		//列表第一名概率大
		if (nearest.x != list[0].x)          //最近的不是第一名
		{
			var first = list[0];
			if (first.y * GetMul(character, first.x) * first.x.stateContainer.HateMul() <
			    nearest.y * GetMul(character, nearest.x) * nearest.x.stateContainer.HateMul() * _rankChange)
			{
				list.Remove(nearest);
				list.Insert(0, nearest);
			}
		}
	}

	/// <summary>
	/// Adds a distance term and a current/max HP term, each from the enemy or help reference tables
	/// with their config multipliers, then adds 1.
	/// </summary>
	float GetMul(Character cha, Character tar)
	{
		bool isEnemy = tar.CharacterCamp != cha.CharacterCamp;

		int distance = StageGrid.Distance(cha.Unit.Blow, tar.Unit.Blow);
		float hp = tar.GetProperty(e_GameProperty.CurrentHp) / tar.GetProperty(e_GameProperty.MaxHp);
		float mulNum;
		if (isEnemy)
		{
			mulNum = ( c_DistanceReference.Refer(distance, true) * config.enemy_dis_mul +
			         c_HpReference.Refer(hp, true) * config.enemy_hp_mul );
		}
		else
		{
			mulNum = ( c_DistanceReference.Refer(distance, false) * config.help_dis_mul +
			         c_HpReference.Refer(hp, false) * config.help_hp_mul );
		}
		return mulNum + 1;
	}

	void Select(out StageGrid tar, out ActiveSkill skill)
	{
		tar = null;
		skill = null;
		//找技能
		List<ActiveSkill> skills = new List<ActiveSkill>(character.ActiveSkills);	//技能列表
		// Points go to l for a longer cooldown (3) and for each higher cost (1 each); the side
		// with more points sorts first. For example, l with CD 3 and ApCost 1 against r with CD 1
		// and ApCost 2 gives 3 to 1, so l comes first.
		skills.Sort((l, r) =>
		{
			int cn = 0, cp = 0;//计数器
			if (l.CoolDown > r.CoolDown)
			{
				cn += 3;
			}
			else if (l.CoolDown < r.CoolDown)
			{
				cp += 3;
			}

			if (l.ApCost != r.ApCost)
			{
				if (l.ApCost > r.ApCost)
				{
					cn++;
				}
				else if (l.ApCost < r.ApCost)
				{
					cp++;
				}
			}

			if (l.MpCost != r.MpCost)
			{
				if (l.MpCost > r.MpCost)
				{
					cn++;
				}
				else if (l.MpCost < r.MpCost)
				{
					cp++;
				}
			}

			if (l.PpCost != r.PpCost)
			{
				if (l.PpCost > r.PpCost)
				{
					cn++;
				}
				else if (l.PpCost < r.PpCost)
				{
					cp++;
				}
			}

			if (l.HpCost != r.HpCost)
			{
				if (l.HpCost > r.HpCost)
				{
					cn++;
				}
				else if (l.HpCost < r.HpCost)
				{
					cp++;
				}
			}

			if (cn > cp)
			{
				return -1;
			}
			if (cn < cp)
			{
				return 1;
			}
			return 0;
		});
		//先获取可攻击的格子再筛选
		foreach (var _skill in skills)
		{
			// Skips grid-targeting skills and any skill not ready or not affordable. The first
			// remaining skill with a legitimate grid in reach is used on a random such grid.
			if (( (int)_skill.config.target_select & (int)( e_TargetSelect.DarkGrid | e_TargetSelect.LightGrid ) ) > 0 || _skill.CurrentCd > 0 ||
			    _skill.Gcd || !_skill.CheckMpCost() || !_skill.CheckApCost() || !_skill.CheckPpCost() || !_skill.CheckHpCost()) continue;
			var cagGrid = character.Unit.Blow.GetDistance(_skill.Carry);		//可攻击到的所有格子
			if (cagGrid.Count > 0)
			{
				List<StageGrid> vCags = new List<StageGrid>(cagGrid.Count);
				foreach (var _t in cagGrid)
				{
					if (_skill.CheckTargetTypeLegitimacy(_t))
					{
						vCags.Add(_t);
					}
				}
				if (vCags.Count > 0)
				{
					skill = _skill;
					tar = SuperTool.RandomElement(vCags);
					return;
				}
			}
		}

		//如果没有可攻击的 获取可以攻击到的格子
		//仇恨列表可能为空
		List<Character> tower = new List<Character>(targetList.Count);//可以攻击到的角色列表
		if (character.stateContainer.Chaos())		//随机行动
		{
			var search = new TargetSearch(character.Unit.Blow);
			search.carry = new[]
			{
				1, config.alert_range + ConfigDataBase<c_Parameters>.First.chaos_carry_add
			};
			search.targetSelect = e_TargetSelect.Help | e_TargetSelect.Enemy | e_TargetSelect.LightGrid;
			var grids = search.GetGrids();
			// Nearest grids first, so the nearest characters are tried first.
			grids.Sort((l, r) =>
			{
				var ducLeft = StageGrid.Distance(character.Unit.Blow, l);
				var ducRight = StageGrid.Distance(character.Unit.Blow, r);
				if (ducLeft < ducRight) return -1;
				if (ducLeft > ducRight) return 1;
				return 0;
			});
			foreach (var grid in grids)
			{
				tower.Add(grid.Character);
			}
		}
		else if(character.stateContainer.Sneer(out var target) && !target.IsDead)	//受到嘲讽
		{
			tower.Add(target); 
		}
		else
		{
			foreach (var rank in targetList)
			{
				tower.Add(rank.x);
			}
		}
		if (tower.Count <= 0)
		{
			return;
		}
		
		List<Character> vTower = new List<Character>();      //可选对象
		List<int> massTable = new List<int>();  //符合条件列表
		foreach (var cha in tower)
		{
			if (cha.IsDead) continue;
			vTower.Add(cha);
			massTable.Add(0);
		}

		if (vTower.Count <= 0)
		{
			tar = null;
			return;
		}
		//遍历选出可攻击到的
		for (int i = 0; i < vTower.Count; i++)
		{
			for (int j = 0; j < skills.Count; j++)
			{
				if(!SpecialCheck(skills[j], vTower[i]))continue;
				massTable[i]++;
				if (!skills[j].CheckTargetTypeLegitimacy(vTower[i].Unit.Blow)) continue;
				massTable[i]++;
				if (skills[j].CurrentCd > 0 ||
				    skills[j].Gcd) continue;
				massTable[i]++;
				if (!skills[j].CheckMpCost() || !skills[j].CheckApCost() || !skills[j].CheckPpCost() || !skills[j].CheckHpCost()) continue;
				massTable[i]++;
				tar = vTower[i].Unit.Blow;
				skill = skills[j];
				return;
			}
		}

		//找满足条件的角色
		int level = 0, id = 0;
		// Falls back to the candidate that got furthest, with skill left null so Execute only
		// approaches. The strict > keeps the earlier candidate on ties, and the first one when all
		// scores are zero.
		for (int i = 0; i < massTable.Count; i++)
		{
			if (massTable[i] > level)
			{
				level = massTable[i];
				id = i;
			}
		}

		tar = vTower[id].Unit.Blow;
		return;
	}

	bool SpecialCheck(ActiveSkill skill, Character tar)
	{
		//特别检测
		//1.治疗是否达到治疗条件
		if (skill.config.skill_effect.Contains(e_SkillEffect.Treat))
		{
			// A ratio above 0.99 counts as full health.
			if (tar.GetProperty(e_GameProperty.CurrentHp) / tar.GetProperty(e_GameProperty.MaxHp) > 0.99)		//满血状态不使用治疗技能
				return false;
		}
		return true;
	}

	/// <summary>
	/// Among grids exactly addit steps from tar, picks the one with the lowest A* rank from this
	/// unit, skipping negative (unreachable) ranks. It returns null if none can be reached, and tar
	/// itself when addit ≤ 0.
	/// </summary>
	StageGrid GetAdditionalDistance(StageGrid tar, int addit)
	{
		if (addit <= 0) return tar;
		List<StageGrid> grids = tar.GetDistance(addit, addit);
		var bestIndex = -1;
		int bestRank = int.MaxValue;
		StageGrid.FindPathType = 0;	//设置为A*
		// Turned on only for these path queries and off again right after.
		character.Unit.Blow.ForceGetPath = true;
		for (int i = 0; i < grids.Count; i++)
		{
			int rank = AStarManager.GetRank(character.Unit.Blow.node, grids[i].node);
			if (rank < 0) continue;
			if (rank < bestRank)
			{
				bestRank = rank;
				bestIndex = i;
			}
		}
		character.Unit.Blow.ForceGetPath = false;
		if (bestIndex < 0) return null;
		return grids[bestIndex];
	}

	public System.Collections.IEnumerator Execute()
	{
		// Guards against a second run of the coroutine overlapping one already in progress.
		if (Executing)
			yield break;
		Executing = true;
		DateTime time = DateTime.Now;
		Scan();
		yield return SuperTimer.WaitTime(0.5f);
		while (true)
		{
			if (Pause)
			{
				yield return SuperTimer.WaitUntil(_ => !Pause);
			}
			if (character.IsDead) break;
			StageGrid tar;
			ActiveSkill skill;
			Select(out tar, out skill);
			// With no usable skill the unit approaches a grid additional_distance away from the
			// target and ends its turn; a null target or unreachable ring also ends it.
			if (skill == null)
			{
				//无可用技能 靠近目标
				//获得同距离目标
				if (tar == null) break;
				StageGrid additionalTar = GetAdditionalDistance(tar, config.additional_distance);
				if (additionalTar == null) break;
				yield return character.Unit.Move(additionalTar);
				break;
			}

			// Too close for the skill's minimum range: rings from Carry[0] outward are tried until
			// one is reachable. The counter ends the turn and raises an exception if over 100 tries
			// fail.
			if (StageGrid.Distance(character.Unit.Blow, tar) < skill.Carry[0])
			{
				StageGrid additionalTar = null;
				int addit = 0;
				int count = 0;
				while (additionalTar == null)
				{
					additionalTar = GetAdditionalDistance(tar, skill.Carry[0] + addit++);
					if (count++ > 100)
					{
						Executing = false;
						character.End();
						throw new Exception("位置寻找错误");
					}
				}
				yield return character.Unit.Move(additionalTar, skill, tar);
				//靠近后重新检测选目标
				if (character.Unit.moveInf != MoveInf.Done) continue;
				break;
			}
			
			yield return character.Unit.Move(tar, skill, tar);
			if (character.Unit.moveInf == MoveInf.Done)
				break;
		}

		// Waits out the rest of 0.5 s only if less than that has passed since the turn started.
		var elapsed = DateTime.Now - time;
		var sec = ( 0.5f - elapsed.TotalSeconds );
		if (sec > 0)
			yield return SuperTimer.WaitTime((float)sec);

		// A dead unit's turn is not ended here; Executing is cleared either way.
		if (!character.IsDead) character.End();
		Executing = false;
	}
}
