/*
 * Keeps a role's tactical trial state consistent with its config and roster. On open and on each
 * step after UnlockTime is set, RefreshRole validates the chosen battle hero and recomputes unlock
 * times. It builds the attack and defense teams once and clears links to units the role no longer
 * has. Before unlock, opening builds the teams only while the defense team has not been
 * initialized. State lives in the trial's flags and named values: battleHero, systemSlot,
 * linkInvalid and attackInitialized.
 */
using System.Collections.Generic;

using ETModel;

namespace ETHotfix
{
    public class Theme_TacticalTrial: AThemeHandler
    {
        protected override void OnOpen(Role role, Theme theme)
        {
            TacticalTrial trial = (TacticalTrial)theme;
            // Once the trial is unlocked, RefreshRole handles team setup itself, so the branch
            // below is skipped.
            if (trial.UnlockTime > 0)
            {
                RefreshRole(role, trial);
                return;
            }

            // Both teams are built here but IsDefenseInitialized is not set, so this repeats on
            // each open until RefreshRole sets it.
            if (!trial.IsDefenseInitialized)
            {
                ResetAttackTeam(role, trial);
                ResetDefenseTeam(role);
            }
        }
 
        protected override void OnStep(Role role, Theme theme)
        {
            if (((TacticalTrial)theme).UnlockTime > 0)
            {
                RefreshRole(role, (TacticalTrial)theme);
            }
        }

        public void RefreshRole(Role role, TacticalTrial trial)
        {
            TacticalTrialActivityConfig config = TacticalTrialConfig.GetActivity(trial.ID);
            // When no activity config exists for this trial ID, nothing is refreshed.
            if (config == null)
            {
                return;
            }

            // 校验英雄可用性
            int battleHero = trial.GetInt("battleHero", 0);
            int[] heroes = TacticalTrialConfig.GetBattleHeroes(config);
            // A chosen hero that the config no longer lists is replaced by the config's first
            // hero. The choices that depend on it (linked unit, own-hero use, system slot) are
            // reset, and linkInvalid is set.
            if (battleHero != 0 && !ListHelper.Contains(heroes, battleHero))
            {
                trial.SetInt("battleHero", heroes[0]);
                // 校验连接单位可用性
                trial.LinkedUnitId = null;
                trial.UseOwnHero = false;
                trial.SetInt("systemSlot", 0);
                trial.SetBoolean("linkInvalid", true);
            }

            // The tutorial counts as complete whenever the tutorial rule is turned off.
            bool tutorialComplete = !TacticalTrialRules.IsTutorialEnabled || TacticalTrialConfig.IsTutorialComplete(role.TacticalTrialInfo, config);

            // 刷新阵容解锁状态
            TacticalTrialRules.RefreshTimes(trial, DateMgr.Game.Now, DateMgr.Game.GetDayStartTime(), DateMgr.Game.GetDayStartTime(trial.StartTime), tutorialComplete);

            // RefreshTimes can change UnlockTime, so it is checked again after the refresh.
            if (trial.UnlockTime > 0)
            {
                if (!trial.IsDefenseInitialized)
                {
                    // attackInitialized keeps an attack team already reset by OnOpen from being
                    // rebuilt, while the defense team is rebuilt here before its flag is set.
                    if (!trial.GetBoolean("attackInitialized", false))
                    {
                        ResetAttackTeam(role, trial);
                    }

                    ResetDefenseTeam(role);
                    trial.IsDefenseInitialized = true;
                }
                else if (role.GetTeam(TeamType.TacticalTrialAttack) == null)
                {
                    // 补建
                    role.Teams.Create((int)TeamType.TacticalTrialAttack);
                }
            }

            // 校验翻牌单位可用性
            if (!string.IsNullOrEmpty(trial.LinkedUnitId))
            {
                long unitId;
                // A link is cleared and flagged when it does not parse as a long or names a unit
                // missing from the role's container.
                if (!long.TryParse(trial.LinkedUnitId, out unitId) || role.UnitContainer.GetUnit(unitId) == null)
                {
                    trial.LinkedUnitId = null;
                    trial.SetBoolean("linkInvalid", true);
                }
            }

            // 校验本部单位可用性
            if (trial.UseOwnHero)
            {
                // Own-hero use is switched off when the role has no unit of the battle hero's
                // class.
                if (role.GetUnitByClassId(TacticalTrialConfig.GetBattleHero(trial)) == null)
                {
                    trial.UseOwnHero = false;
                }
            }
        }

        private static void ResetAttackTeam(Role role, TacticalTrial trial)
        {
            // Dropping the team before creating it gives an empty attack team on every reset.
            role.Teams.Drop((int)TeamType.TacticalTrialAttack);
            role.Teams.Create((int)TeamType.TacticalTrialAttack);
            trial.UseOwnHero = false;
            trial.SetInt("systemSlot", 0);
            // Marks the attack team as built, so RefreshRole's first initialization does not reset
            // it again.
            trial.SetBoolean("attackInitialized", true);
        }

        private static void ResetDefenseTeam(Role role)
        {
            role.Teams.Drop((int)TeamType.TacticalTrialDefense);
            TeamEns dst = role.Teams.Create((int)TeamType.TacticalTrialDefense);
            // The defense team is filled from the main team; when there is no main team it stays
            // empty.
            TeamEns src = role.GetTeam(TeamType.Main);
            if (src == null)
            {
                return;
            }
            
            Dictionary<int, long> reinforces = null;
            foreach (int slot in src.IID2Slot.Values)
            {
                if (UnitSlotConfigCategory.Instance.IsReinforcements(slot))
                {
                    if (reinforces == null)
                    {
                        reinforces = new Dictionary<int, long>();
                    }
                    // Reinforcement slots of the main team are collected with value 0 and passed
                    // to QuickTeam; the map stays null when there are none.
                    reinforces[slot] = 0;
                }
            }
            TeamEnsExtension.QuickTeam(dst, src, reinforces);
        }
    }
}
