/*
 * Fills the selected-unit panel with a combat preview for the selected unit against the current
 * attack-preview target. If the selected unit can damage the city on the preview tile, the city is
 * the target; otherwise the preview unit is, when one exists. Each applicable nonzero modifier
 * becomes one row: attacker rows go under the "-UnitAttackPreview-Bonus" sub-tag and defender rows
 * under "-UnitAttackPreview-EnemyUnit-Bonus", each indexed by its own running counter. Rows appear
 * in the order the checks run, and each list ends with a total strength row. After the branch the
 * method writes HP, damage to the target, counter-attack damage, the critical flag and both row
 * counts, so the panel knows how many rows each list holds.
 */
using Ixretec.UIInterfaces;
using Ixretec.SystemCore;
using UnityEngine;
using UnityEngine.UI;

using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;


namespace WelmeZa.ClientCore
{
    public partial class ClientUI : TextHelper, IUIEventListener
    {
        /// <summary>
        /// Rebuilds the whole preview on every call; nothing is kept between calls except what the
        /// panel already holds. selectedUnit.tile() is called without a null check, so this must
        /// only run while a unit is selected. The method is virtual, so a subclass can replace the
        /// whole preview layout.
        /// </summary>
        public virtual void updateUnitAttackPreviewSelection()
        {
            // Both possible targets are read up front. bDamageCity later decides which one is
            // used, so when the city case applies, any preview unit is left out of the stats and
            // the counter-attack call.
            Tile attackPreviewTile = mManager.Selection.getAttackPreviewTile();
            Unit attackPreviewUnit = mManager.Selection.getAttackPreviewUnit();

            Unit selectedUnit = mManager.Selection.getSelectedUnit();
            // tile is the attacker's own tile. Attacker-side checks on terrain, vegetation,
            // height, ownership and family territory read this tile. Defender-side checks read
            // attackPreviewTile instead.
            Tile tile = selectedUnit.tile();

            using (new WidgetDataScope("NONE"))
            using (new WidgetDataScope("NONE"))
            {

                using (new WidgetDataScope("NONE"))
                {

                    using (var strAutoScope = CollectionCache.GetStringBuilderScoped())
                    using (new WidgetDataScope("NONE"))
                    {
                        TextVariable valueText = TEXTVAR("");
                        int enemyCurrentHP = 0;
                        int enemyMaxHP = 0;
                        // damage, enemyCurrentHP and enemyMaxHP stay 0 unless a branch assigns
                        // them. With no valid target the panel still receives zero HP and zero
                        // damage, and the damage text key is left empty.
                        int damage = 0;
                        // Only the unit branch fills critical. For a city target it stays 0, which
                        // writes false to EnemyUnit-Critical-IsActive at the end.
                        int critical = 0;
                        // Each counter is both the index of the next free sub-tag in its list and,
                        // at the end, the row count sent to the panel. Every row must raise
                        // exactly the counter of the list it was written to. Otherwise the next
                        // row lands on the same index and replaces it, or the count covers an
                        // index that was never filled.
                        int numAttackBonuses = 0;
                        int numDefenseBonuses = 0;
                        int attackStrength = 0;
                        // baseStat, opinionStat and effectStat are scratch values shared by all
                        // blocks. Each block assigns before it reads, so no value carries from one
                        // check into the next.
                        int baseStat = 0;
                        int opinionStat = 0;
                        int effectStat = 0;

                        City city = null;

                        // Both target IDs are reset to -1 before the branch, so an ID from an
                        // earlier preview cannot survive. Only the branch that runs sets one of
                        // them back to a real ID.
                        mSelectedPanel.SetInt("EnemyUnit-UnitID", -1);
                        mSelectedPanel.SetInt("EnemyUnit-CityID", -1);
                           
                        // The city case is tested first and wins whenever canDamageCity is true.
                        // The unit branch runs only when it is false and the preview unit is
                        // non-null. If neither holds, no rows are added and both counts written at
                        // the end are 0.
                        bool bDamageCity = selectedUnit.canDamageCity(attackPreviewTile, true);

                        if (bDamageCity)
                        {
                            // Every later step of this branch reads city without a null check, so
                            // the branch relies on the preview tile holding a city whenever
                            // canDamageCity returned true.
                            city = attackPreviewTile.city();

                            mSelectedPanel.SetInt("EnemyUnit-CityID", city.getID());
                            mSelectedPanel.SetTEXT("EnemyUnit-Name", TextManager, TEXTVAR(city.getName()));
                            // Here the enemy strength header is a link built from the city object.
                            // The unit branch instead shows the number computed by
                            // defendUnitStrength.
                            mSelectedPanel.SetTEXT("EnemyUnit-Strength", TextManager, HelpText.buildStrengthCityLinkVariable(city));

                            enemyCurrentHP = city.getHP();
                            enemyMaxHP = city.getHPMax();
                            // This value is only displayed. It ends up in
                            // EnemyUnit-DamagePreviewHP and in the damage text written after the
                            // branch.
                            damage = selectedUnit.attackCityDamage(tile, city, 100, true);

                            baseStat = selectedUnit.baseStrength();
                            // The base row appears only when modifiers change the final strength.
                            // With base 6 and final 6 nothing is added, because the total row
                            // would repeat the same number. With base 6 and final 8, the list
                            // starts with a 6 and the modifier rows follow.
                            if (baseStat != selectedUnit.attackCityStrength(tile, city, true))
                            {
                                // GetSubTag is addressed with the current counter, so this row
                                // takes the next free slot of the attacker list. Because this
                                // check comes first, the base row, when present, is always at
                                // index 0.
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_BASE");
                                // The second argument is false for absolute strengths (base and
                                // total rows). Every modifier row below passes true.
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(baseStat, false));

                                numAttackBonuses++;
                            }

                            // City defense starts with the global base strength as its own row. A
                            // zero global value adds no row here; the population term below may
                            // still add one.
                            baseStat = Infos.Globals.CITY_STRENGTH_BASE;
                            if (baseStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_BASE");
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(baseStat, false));

                                numDefenseBonuses++;
                            }

                            // The population term is population times CITY_STRENGTH_PER. With
                            // population 5 and a per-pop value of 2 the row shows 10; a population
                            // of 0 gives 0, and no row is added.
                            baseStat = city.getPopulation() * Infos.Globals.CITY_STRENGTH_PER;
                            if (baseStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_CITY_ATTACK_PREVIEW_POPULATION");
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(baseStat, false));

                                numDefenseBonuses++;
                            }

                            // general is kept in scope for the nation and tribe checks further
                            // down, which test it against null again.
                            Character general = selectedUnit.general();
                            if (general != null)
                            {
                                // The general's total attack rating is one row. The attacking
                                // player's opinion of that general can add a second, separate row
                                // below. Each row is added only if its own value is nonzero.
                                opinionStat = general.getRatingAttackModifierTotal();
                                if (opinionStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_GENERAL");
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(opinionStat, true));

                                    numAttackBonuses++;
                                }

                                // The opinion is looked up on selectedUnit.player(), so this block
                                // expects a unit with a general to also have a player.
                                OpinionCharacterType opinion = selectedUnit.player().getCharacterOpinion(general);
                                if (opinion != OpinionCharacterType.NONE)
                                {
                                    // The opinion type itself is not listed. The row shows the
                                    // strength modifier stored for that opinion in the Infos
                                    // tables, and an opinion with a zero modifier adds nothing.
                                    effectStat = Infos.opinionCharacter(opinion).miStrengthModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_GENERAL_OPINION", HelpText.buildOpinionCharacterLinkVariable(opinion, general, selectedUnit.getPlayer(), GenderType.NONE));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // Runs only when exactly one of the two tiles is water, meaning the
                            // attack crosses a shoreline. The label follows the attacker's tile:
                            // an attacker on water hitting land reads WATER_VS_LAND, the opposite
                            // case LAND_VS_WATER.
                            if (tile.isWater() != attackPreviewTile.isWater())
                            {
                                baseStat = Infos.Globals.LAND_WATER_MODIFIER;
                                if (baseStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.Label = TEXT(tile.isWater() ? "TEXT_UI_UNIT_ATTACK_PREVIEW_WATER_VS_LAND" : "TEXT_UI_UNIT_ATTACK_PREVIEW_LAND_VS_WATER");
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(baseStat, true));

                                    numAttackBonuses++;
                                }

                                // Within the shoreline case, each attacker effect with its own
                                // water-land modifier adds one more row after the global one.
                                // Outside the shoreline case these effect fields are never read.
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miWaterLandAttackModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        // Effect rows set their label through SetTEXT with a link
                                        // variable that names the effect for this unit. Fixed rows
                                        // instead assign a localized string to the Label property.
                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // Most attacker rows from here on come from the unit's effect list.
                            // Each effect whose field is nonzero adds its own row, so two effects
                            // with strength modifiers give two rows rather than one summed row.
                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).miStrengthModifier;
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                // The adjacency test sits inside the loop and runs once per effect
                                // with a nonzero modifier, but its result does not depend on the
                                // effect. If it fails, no effect adds a row.
                                effectStat = Infos.effectUnit(effect).miAdjacentSameModifier;
                                if (effectStat != 0)
                                {
                                    if (tile.adjacentTileFriendUnitSame(selectedUnit))
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        // The label names the attacker's own unit type, since the
                                        // bonus is about a friendly unit of that same type nearby.
                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_ADJACENT_SAME_UNIT", HelpText.buildUnitTypeLinkVariable(selectedUnit.getType(), Game, null, true));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // Settlement and urban checks read the target tile, not the attacker's
                            // tile. They are separate ifs, so both can apply to one attack.
                            if (attackPreviewTile.isSettlement())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miSettlementAttackModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        // The UNIT_BONUS_VS label takes two links, the target kind
                                        // (settlement here, urban below) and the effect that
                                        // grants the bonus.
                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS_VS", HelpText.buildSettlementLinkVariable(), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            if (attackPreviewTile.isUrban())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miUrbanAttackModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS_VS", HelpText.buildUrbanLinkVariable(), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // Vegetation, terrain and height "From" modifiers are keyed by the
                            // attacker's own tile. The enum value is cast to int and used as an
                            // array index, so each effect's array needs an entry for every type,
                            // or the lookup throws IndexOutOfRangeException.
                            if (tile.hasVegetation())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).maiVegetationFromModifier[(int)tile.getVegetation()];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                // Terrain and height are read with no guard like hasVegetation, so
                                // every tile is expected to have both. An effect with a nonzero
                                // entry for the current terrain adds a row on every attack from
                                // such a tile.
                                effectStat = Infos.effectUnit(effect).maiTerrainFromModfier[(int)tile.getTerrain()];
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                // Height works the same way, keyed by the attacker tile's height.
                                // One effect can add three rows in this stretch: vegetation,
                                // terrain and height.
                                effectStat = Infos.effectUnit(effect).maiHeightFromModifier[(int)tile.getHeight()];
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            // Only the value returned by familyTerritoryModifier for the
                            // attacker's tile is used here; any nonzero result, positive or
                            // negative, is listed. The label links the unit's family.
                            effectStat = selectedUnit.familyTerritoryModifier(tile);
                            if (effectStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_FAMILY_TERRITORY", HelpText.buildFamilyLinkVariable(selectedUnit.getFamily(), Game, true));
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                numAttackBonuses++;
                            }

                            // Home modifiers count only when the attacker stands on a tile owned
                            // by its own player. An unowned tile skips the block because hasOwner
                            // is tested before getOwner.
                            if (tile.hasOwner())
                            {
                                if (tile.getOwner() == selectedUnit.getPlayer())
                                {
                                    foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                    {
                                        effectStat = Infos.effectUnit(effect).miHomeModifier;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // Only the attacker's "damaged us" modifiers are checked against a
                            // city. This branch lists no "damaged them" rows, unlike the unit
                            // branch, which checks both directions.
                            if (selectedUnit.isDamaged())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miDamagedUsModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // The tribe-level AI modifier is listed when the target city is a
                            // tribe city and the attacker is not human. Its label names the
                            // current tribe level from Game.tribeLevel().
                            if (city.isTribe())
                            {
                                if (!selectedUnit.isHuman())
                                {
                                    effectStat = Game.tribeLevel().miAIModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        // TEXTVAR_TYPE wraps the tribe level's name for the label.
                                        // The value column shows miAIModifier from the same level.
                                        bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_AI_MODIFIER", TEXTVAR_TYPE(Game.tribeLevel().mName));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            if (general != null)
                            {
                                // The same-nation check needs the general to have a nation and the
                                // unit to have a player, because it compares
                                // selectedUnit.player().getNation() just below.
                                if (general.hasNation() && selectedUnit.hasPlayer())
                                {
                                    if (general.getNation() == city.getNation())
                                    {
                                        // The bonus needs the general's nation to match the city's
                                        // while the attacking player's nation differs. A general
                                        // of the city's nation serving a player of another nation
                                        // gets it; a general serving their own nation's player
                                        // does not.
                                        if (selectedUnit.player().getNation() != city.getNation())
                                        {
                                            effectStat = Infos.Globals.GENERAL_SAME_NATION_MODIFIER;
                                            if (effectStat != 0)
                                            {
                                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                                bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_GENERAL_SAME_NATION");
                                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                                numAttackBonuses++;
                                            }
                                        }
                                    }
                                }

                                // When both the general and the city belong to tribes, exactly one
                                // of the same-tribe or different-tribe rows is considered,
                                // depending on whether the tribes match. Either one is still
                                // dropped if its global value is zero.
                                if (general.isTribe() && city.isTribe())
                                {
                                    if (general.getTribe() == city.getTribe())
                                    {
                                        effectStat = Infos.Globals.GENERAL_SAME_TRIBE_MODIFIER;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_GENERAL_SAME_TRIBE");
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                    else
                                    {
                                        effectStat = Infos.Globals.GENERAL_DIFF_TRIBE_MODIFIER;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_GENERAL_DIFF_TRIBE");
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // River crossing bonuses count only for melee attackers.
                            // isRiverCrossing compares the attacker's tile with the target tile.
                            if (selectedUnit.info().mbMelee)
                            {
                                if (tile.isRiverCrossing(attackPreviewTile))
                                {
                                    foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                    {
                                        effectStat = Infos.effectUnit(effect).miRiverAttackModifier;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            // The label pairs a river link with the effect link,
                                            // and the value is that effect's
                                            // miRiverAttackModifier.
                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS", HelpText.buildRiverLinkVariable(), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // distanceModifier takes both tiles. Any nonzero result, positive or
                            // negative, becomes a row.
                            effectStat = selectedUnit.distanceModifier(tile, attackPreviewTile);
                            if (effectStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_DISTANCE");
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                numAttackBonuses++;
                            }

                            // The city's own strength modifier goes to the defense list, labelled
                            // with the city's name because no effect object stands behind it.
                            effectStat = city.getStrengthModifier();
                            if (effectStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                bonusTag.SetTEXT("Label", TextManager, TEXTVAR(city.getName()));
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                numDefenseBonuses++;
                            }


                            // The total rows are added last and always, even when no modifiers
                            // were found. For a city target, each list therefore ends with at
                            // least one row: with no bonuses at all, Bonus-Count ends at 1.
                            UIAttributeTag attackTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                            // This is the same call used for the base comparison at the top of the
                            // branch, so the total matches the value that decided whether the base
                            // row was shown.
                            attackStrength = selectedUnit.attackCityStrength(tile, city, true);
                            attackTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_ATTACK");
                            attackTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(attackStrength, false));

                            numAttackBonuses++;


                            UIAttributeTag defenseTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                            // The defense total is city.strength(), which takes no attacker
                            // argument. The rows above list its parts but are not summed here.
                            int defenseStrength = city.strength();
                            defenseTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_DEFENSE");
                            defenseTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(defenseStrength, false));

                            numDefenseBonuses++;


                                
                            // Unit-AttackStrength is the header value near the attacker's name and
                            // repeats the total row's number.
                            mSelectedPanel.SetTEXT("Unit-AttackStrength", TextManager, HelpText.buildAttackValueLinkVariable(selectedUnit.attackCityStrength(tile, city, true), false));

                        }
                        else if (attackPreviewUnit != null)
                        {
                            // Only the unit ID is set here; CityID keeps the -1 written before the
                            // branch.
                            mSelectedPanel.SetInt("EnemyUnit-UnitID", attackPreviewUnit.getID());

                            enemyCurrentHP = attackPreviewUnit.getHP();
                            enemyMaxHP = attackPreviewUnit.getHPMax();
                            // Damage to the defending unit is shown the same way as damage to a
                            // city: as EnemyUnit-DamagePreviewHP and in the text written after the
                            // branch.
                            damage = selectedUnit.attackUnitDamage(tile, attackPreviewUnit, 100, -1, true);

                            mSelectedPanel.SetTEXT("EnemyUnit-Name", TextManager, HelpText.buildUnitNameVariable(attackPreviewUnit, Game));
                            // Defender strength is computed for this attacker on the target tile.
                            // The same call is repeated for the base comparison and the total row,
                            // so all three agree.
                            mSelectedPanel.SetTEXT("EnemyUnit-Strength", TextManager, HelpText.buildDefenseValueLinkVariable(attackPreviewUnit.defendUnitStrength(attackPreviewTile, selectedUnit, true), false));

                            // critical here is the defender's chance. When it is positive, the
                            // enemy critical text is set, and the flag written at the end turns
                            // on. The attacker's own chance is listed separately near the end of
                            // this branch.
                            critical = attackPreviewUnit.criticalChance();
                            if (critical > 0)
                            {
                                mSelectedPanel.SetTEXT("EnemyUnit-Critical", TextManager, HelpText.buildCriticalValueLinkVariable(attackPreviewUnit, true));
                            }

                            baseStat = selectedUnit.baseStrength();
                            // The attacker's base row follows the same rule as for cities, but
                            // compares against attackUnitStrength with the defender and its tile.
                            if (baseStat != selectedUnit.attackUnitStrength(tile, attackPreviewUnit.tile(), attackPreviewUnit, true))
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_BASE");
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(baseStat, false));

                                numAttackBonuses++;
                            }

                            baseStat = attackPreviewUnit.baseStrength();
                            // The defender's base row is listed only if defendUnitStrength differs
                            // from baseStrength. For example, base 5 with a fortified total of 7
                            // starts the defense list with 5.
                            if (baseStat != attackPreviewUnit.defendUnitStrength(attackPreviewTile, selectedUnit, true))
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_BASE");
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(baseStat, false));

                                numDefenseBonuses++;
                            }

                            Character attackGeneral = selectedUnit.general();
                            if (attackGeneral != null)
                            {
                                // Only the attacking general's rating-based attack modifier is
                                // listed here; the defending general's defense rating is handled
                                // separately below.
                                opinionStat = attackGeneral.getRatingAttackModifierTotal();
                                if (opinionStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_GENERAL");
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(opinionStat, true));

                                    numAttackBonuses++;
                                }

                                // As in the city branch, the opinion comes from the attacker's
                                // player, and its strength modifier is a separate row from the
                                // rating.
                                OpinionCharacterType opinion = selectedUnit.player().getCharacterOpinion(attackGeneral);
                                if (opinion != OpinionCharacterType.NONE)
                                {
                                    effectStat = Infos.opinionCharacter(opinion).miStrengthModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_GENERAL_OPINION", HelpText.buildOpinionCharacterLinkVariable(opinion, attackGeneral, selectedUnit.getPlayer(), GenderType.NONE));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // The defender side has its own general rows. The first is the
                            // defending player's opinion of its general, listed on the defense
                            // side with the defense link variable.
                            Character defenseGeneral = attackPreviewUnit.general();
                            if (defenseGeneral != null)
                            {
                                // attackPreviewUnit.player() is read whenever the defender has a
                                // general, so such a defender is expected to have a player.
                                OpinionCharacterType opinion = attackPreviewUnit.player().getCharacterOpinion(defenseGeneral);
                                if (opinion != OpinionCharacterType.NONE)
                                {
                                    effectStat = Infos.opinionCharacter(opinion).miStrengthModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_GENERAL_OPINION", HelpText.buildOpinionCharacterLinkVariable(opinion, defenseGeneral, attackPreviewUnit.getPlayer(), GenderType.NONE));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }

                            // general holds the same attackPreviewUnit.general() value as
                            // defenseGeneral. This block adds the general's defense rating as its
                            // own row after the opinion row.
                            Character general = attackPreviewUnit.general();
                            if (general != null)
                            {
                                effectStat = general.getRatingDefenseModifierTotal();
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                    bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_GENERAL_ENEMY_DEFENSE");
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                    numDefenseBonuses++;
                                }
                            }

                            // Effect strength rows are listed for both sides: attacker effects go
                            // to the attack list, defender effects to the defense list. Each
                            // side's label links the effect to its own unit.
                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).miStrengthModifier;
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).miStrengthModifier;
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                    numDefenseBonuses++;
                                }
                            }

                            // miAttackModifier is read only for the attacker and miDefenseModifier
                            // only for the defender. A unit carrying both fields shows only the
                            // one that matches its role in this attack.
                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).miAttackModifier;
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).miDefenseModifier;
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                    numDefenseBonuses++;
                                }
                            }

                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).miFlankingAttackModifier;
                                if (effectStat != 0)
                                {
                                    // tile.flankingAttack decides for this attack whether flanking
                                    // applies. Like the adjacency test, it is evaluated only for
                                    // effects with a nonzero modifier.
                                    if (tile.flankingAttack(selectedUnit, attackPreviewTile))
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_FLANKING_ATTACK", HelpText.buildUnitTypeLinkVariable(selectedUnit.getType(), Game, null, true));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // This loop walks every effect type id from 0 to effectUnitsNum()
                            // minus 1 and keeps those the attacker has. Rows therefore come out in
                            // id order, not in the order getEffectUnits() returns.
                            for (EffectUnitType effect = 0; effect < Infos.effectUnitsNum(); effect++)
                            {
                                if (selectedUnit.hasEffectUnit(effect))
                                {
                                    effectStat = Infos.effectUnit(effect).miAdjacentSameModifier;
                                    if (effectStat != 0)
                                    {
                                        if (tile.adjacentTileFriendUnitSame(selectedUnit))
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            // Here the label is set through SetTEXT with
                                            // TEXTVAR_TYPE instead of assigning the Label
                                            // property. The text key and unit-type link match the
                                            // adjacency row in the city branch.
                                            bonusTag.SetTEXT("Label", TextManager, TEXTVAR_TYPE("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_ADJACENT_SAME_UNIT", HelpText.buildUnitTypeLinkVariable(selectedUnit.getType(), Game, null, true)));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // The defender's adjacency check uses the target tile and the
                            // defender. A defender with a friendly unit of its own type next to it
                            // can add rows to the defense list.
                            for (EffectUnitType effect = 0; effect < Infos.effectUnitsNum(); effect++)
                            {
                                if (attackPreviewUnit.hasEffectUnit(effect))
                                {
                                    effectStat = Infos.effectUnit(effect).miAdjacentSameModifier;
                                    if (effectStat != 0)
                                    {
                                        if (attackPreviewTile.adjacentTileFriendUnitSame(attackPreviewUnit))
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                            bonusTag.SetTEXT("Label", TextManager, TEXTVAR_TYPE("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_ADJACENT_SAME_UNIT", HelpText.buildUnitTypeLinkVariable(attackPreviewUnit.getType(), Game, null, true)));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                            numDefenseBonuses++;
                                        }
                                    }
                                }
                            }

                            // miAdjacentSameDefenseModifier is a separate field from
                            // miAdjacentSameModifier. Both are checked for the defender, so one
                            // effect with both fields set adds two rows when the adjacency test
                            // passes.
                            foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).miAdjacentSameDefenseModifier;
                                if (effectStat != 0)
                                {
                                    if (attackPreviewTile.adjacentTileFriendUnitSame(attackPreviewUnit))
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, TEXTVAR_TYPE("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_ADJACENT_SAME_UNIT", HelpText.buildUnitTypeLinkVariable(attackPreviewUnit.getType(), Game, null, true)));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }

                            // The fortify bonus is read from the defender itself, and any nonzero
                            // value is listed.
                            effectStat = attackPreviewUnit.getFortifyBonus();
                            if (effectStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_FORTIFY");
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                numDefenseBonuses++;
                            }

                            // The testudo bonus is listed only when the attacker's unit type has a
                            // maximum range above 0. Against an attacker whose miRangeMax is 0 it
                            // never appears, even if the defender has one.
                            if (selectedUnit.info().miRangeMax > 0)
                            {
                                effectStat = attackPreviewUnit.getTestudoBonus();
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                    bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_TESTUDO");
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                    numDefenseBonuses++;
                                }
                            }

                            // Same shoreline rule as the city branch: the global row first, then
                            // any water-land rows from the attacker's effects.
                            if (tile.isWater() != attackPreviewTile.isWater())
                            {
                                baseStat = Infos.Globals.LAND_WATER_MODIFIER;
                                if (baseStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.Label = TEXT(tile.isWater() ? "TEXT_UI_UNIT_ATTACK_PREVIEW_WATER_VS_LAND" : "TEXT_UI_UNIT_ATTACK_PREVIEW_LAND_VS_WATER");
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(baseStat, true));

                                    numAttackBonuses++;
                                }

                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miWaterLandAttackModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // Settlement bonuses are read from the attacker's effects against the
                            // target tile, as for cities.
                            if (attackPreviewTile.isSettlement())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miSettlementAttackModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS_VS", HelpText.buildSettlementLinkVariable(), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // Urban, vegetation and open-ground checks form one else-if chain on
                            // the target tile. Urban wins, vegetation comes next, and the
                            // open-ground terrain and height rows are read only when the tile is
                            // neither urban nor vegetated, has no improvement, and the attacker is
                            // melee.
                            if (attackPreviewTile.isUrban())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miUrbanAttackModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS_VS", HelpText.buildUrbanLinkVariable(), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }

                                // On an urban tile the defender's effects can also add urban
                                // defense rows to the defense list.
                                foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miUrbanDefenseModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS", HelpText.buildUrbanLinkVariable(), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }
                            else if (attackPreviewTile.hasVegetation())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    // The target vegetation's defense value against each attacker
                                    // effect is negated and listed on the attack side, so a value
                                    // of 20 shows as a -20 attack row. The array is indexed by the
                                    // attacker effect's id.
                                    effectStat = -attackPreviewTile.vegetation().maiDefendEffectUnit[(int)effect];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        // The label names the vegetation through TEXTVAR_TYPE on
                                        // its meName field, together with the effect link.
                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS_VS", TEXTVAR_TYPE(attackPreviewTile.vegetation().meName), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }

                                foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                                {
                                    // The defender's own vegetation "From" modifier is keyed by
                                    // the target tile's vegetation, mirroring the attacker's
                                    // lookup on its own tile.
                                    effectStat = Infos.effectUnit(effect).maiVegetationFromModifier[(int)attackPreviewTile.getVegetation()];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }
                            else if ((!attackPreviewTile.hasImprovement()) && (selectedUnit.info().mbMelee))
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    // The terrain melee defense value is negated per attacker
                                    // effect, in the same way as vegetation above.
                                    effectStat = -attackPreviewTile.terrain().maiDefendMeleeEffectUnit[(int)effect];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS_VS", TEXTVAR_TYPE(attackPreviewTile.terrain().meName), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }

                                    // Height is checked in the same loop, so one effect can add
                                    // two rows here: one labelled with the terrain, one with the
                                    // height.
                                    effectStat = -attackPreviewTile.height().maiDefendMeleeEffectUnit[(int)effect];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS_VS", TEXTVAR_TYPE(attackPreviewTile.height().mName), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                            {
                                // The defender's terrain and height "From" modifiers sit outside
                                // the else-if chain above, so they are read for every target tile,
                                // keyed by its terrain and height.
                                effectStat = Infos.effectUnit(effect).maiTerrainFromModfier[(int)attackPreviewTile.getTerrain()];
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                    numDefenseBonuses++;
                                }
                            }

                            foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).maiHeightFromModifier[(int)attackPreviewTile.getHeight()];
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                    numDefenseBonuses++;
                                }
                            }

                            // The defender's family territory modifier is evaluated for the target
                            // tile, where the defender stands.
                            effectStat = attackPreviewUnit.familyTerritoryModifier(attackPreviewTile);
                            if (effectStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_FAMILY_TERRITORY", HelpText.buildFamilyLinkVariable(attackPreviewUnit.getFamily(), Game, true));
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                numDefenseBonuses++;
                            }

                            if (attackPreviewTile.hasOwner())
                            {
                                // The defender's home modifiers require the target tile's owner to
                                // be the defender's own player.
                                if (attackPreviewTile.getOwner() == attackPreviewUnit.getPlayer())
                                {
                                    foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                                    {
                                        effectStat = Infos.effectUnit(effect).miHomeModifier;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                            bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                            numDefenseBonuses++;
                                        }
                                    }
                                }
                            }

                            // Improvement defense needs a finished improvement. The plain modifier
                            // applies when the tile is unowned or its team is not hostile to the
                            // defender. The friendly modifier also needs an owner. On an owned,
                            // non-hostile tile both conditions hold, so two rows can appear, such
                            // as +25 and +10. On an unowned tile only the first can.
                            if (attackPreviewTile.hasImprovementFinished())
                            {
                                if (!attackPreviewTile.hasOwner() || !Game.isHostileUnit(attackPreviewTile.getTeam(), TribeType.NONE, attackPreviewUnit))
                                {
                                    // Both improvement rows use the same improvement link as their
                                    // label; only the value field read from the improvement
                                    // differs.
                                    effectStat = attackPreviewTile.improvement().miDefenseModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildImprovementLinkVariable(attackPreviewTile.getImprovement(), attackPreviewTile, false));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }

                                if (attackPreviewTile.hasOwner() && !Game.isHostileUnit(attackPreviewTile.getTeam(), TribeType.NONE, attackPreviewUnit))
                                {
                                    effectStat = attackPreviewTile.improvement().miDefenseModifierFriendly;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildImprovementLinkVariable(attackPreviewTile.getImprovement(), attackPreviewTile, false));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }

                            // The attacker's own-tile vegetation, terrain and height rows come
                            // after the defender's tile rows here. In the city branch they come
                            // earlier, so only the row order differs between the two branches.
                            if (tile.hasVegetation())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).maiVegetationFromModifier[(int)tile.getVegetation()];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                // The attacker terrain lookup is keyed by its own tile, as in the
                                // city branch; the target terrain was handled above for the
                                // defender.
                                effectStat = Infos.effectUnit(effect).maiTerrainFromModfier[(int)tile.getTerrain()];
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                            {
                                effectStat = Infos.effectUnit(effect).maiHeightFromModifier[(int)tile.getHeight()];
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            // The attacker's family territory row uses its own tile, matching the
                            // defender row above that used the target tile.
                            effectStat = selectedUnit.familyTerritoryModifier(tile);
                            if (effectStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_FAMILY_TERRITORY", HelpText.buildFamilyLinkVariable(selectedUnit.getFamily(), Game, true));
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                numAttackBonuses++;
                            }

                            // The attacker's home modifiers apply when the attacker stands on a
                            // tile owned by its own player.
                            if (tile.hasOwner())
                            {
                                if (tile.getOwner() == selectedUnit.getPlayer())
                                {
                                    foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                    {
                                        effectStat = Infos.effectUnit(effect).miHomeModifier;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // When the defender is damaged, its "damaged us" effects go to the
                            // defense list and the attacker's "damaged them" effects go to the
                            // attack list. The next block handles the mirror case, and both blocks
                            // can run in one preview when both units are damaged.
                            if (attackPreviewUnit.isDamaged())
                            {
                                foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miDamagedUsModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }

                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miDamagedThemModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }


                            // When the attacker is damaged, its own "damaged us" effects go to the
                            // attack list and the defender's "damaged them" effects go to the
                            // defense list.
                            if (selectedUnit.isDamaged())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miDamagedUsModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }

                                foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miDamagedThemModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }

                            // General modifiers cross sides. If the attacker has a general, the
                            // defender's effects with miGeneralModifier go to the defense list. If
                            // the defender has one, the attacker's effects go to the attack list.
                            if (selectedUnit.hasGeneral())
                            {
                                foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miGeneralModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }

                            if (attackPreviewUnit.hasGeneral())
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).miGeneralModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // A tribe attacker facing a non-human defender adds a defense row. A
                            // tribe defender facing a non-human attacker adds an attack row. Both
                            // take the same miAIModifier from the current tribe level.
                            if (selectedUnit.isTribe())
                            {
                                if (!attackPreviewUnit.isHuman())
                                {
                                    effectStat = Game.tribeLevel().miAIModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_AI_MODIFIER", TEXTVAR_TYPE(Game.tribeLevel().mName));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }
                                }
                            }

                            if (attackPreviewUnit.isTribe())
                            {
                                if (!selectedUnit.isHuman())
                                {
                                    effectStat = Game.tribeLevel().miAIModifier;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_AI_MODIFIER", TEXTVAR_TYPE(Game.tribeLevel().mName));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // The hidden-attack bonus applies when the attacker's tile is hidden
                            // from the defender's team, as judged by isHiddenTileFrom.
                            if (selectedUnit.isHiddenTileFrom(attackPreviewUnit.getTeam(), tile))
                            {
                                effectStat = Infos.Globals.HIDDEN_ATTACK_MODIFIER;
                                if (effectStat != 0)
                                {
                                    UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                    bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_HIDDEN_ATTACK");
                                    bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                    numAttackBonuses++;
                                }
                            }

                            // The same-family bonus needs an attacker with both a family and a
                            // player, a defender with no player, and matching families.
                            if (selectedUnit.hasFamily() && selectedUnit.hasPlayer() && !attackPreviewUnit.hasPlayer())
                            {
                                if (selectedUnit.getFamily() == attackPreviewUnit.getFamily())
                                {
                                    effectStat = Infos.Globals.SAME_FAMILY_MODIFIER;
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_SAME_FAMILY");
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }
                                }
                            }

                            // attackGeneral is read again before these checks. The nation and
                            // tribe rules match the city branch but compare against the defending
                            // unit's nation and tribe.
                            attackGeneral = selectedUnit.general();
                            if (attackGeneral != null)
                            {
                                if (attackGeneral.hasNation() && selectedUnit.hasPlayer())
                                {
                                    if (attackGeneral.getNation() == attackPreviewUnit.getNation())
                                    {
                                        // As for cities, the row appears only when the general's
                                        // nation matches the defender's while the attacking
                                        // player's nation does not.
                                        if (selectedUnit.player().getNation() != attackPreviewUnit.getNation())
                                        {
                                            effectStat = Infos.Globals.GENERAL_SAME_NATION_MODIFIER;
                                            if (effectStat != 0)
                                            {
                                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                                bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_GENERAL_SAME_NATION");
                                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                                numAttackBonuses++;
                                            }
                                        }
                                    }
                                }

                                // Only when both the general and the defender belong to tribes is
                                // one of the same-tribe or different-tribe rows considered.
                                if (attackGeneral.isTribe() && attackPreviewUnit.isTribe())
                                {
                                    if (attackGeneral.getTribe() == attackPreviewUnit.getTribe())
                                    {
                                        effectStat = Infos.Globals.GENERAL_SAME_TRIBE_MODIFIER;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_GENERAL_SAME_TRIBE");
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                    else
                                    {
                                        effectStat = Infos.Globals.GENERAL_DIFF_TRIBE_MODIFIER;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_GENERAL_DIFF_TRIBE");
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // River crossing bonuses again apply only to melee attackers crossing
                            // between the two tiles.
                            if (selectedUnit.info().mbMelee)
                            {
                                if (tile.isRiverCrossing(attackPreviewTile))
                                {
                                    foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                    {
                                        effectStat = Infos.effectUnit(effect).miRiverAttackModifier;
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_BONUS", HelpText.buildRiverLinkVariable(), HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // The distance modifier is listed in the same way as in the city
                            // branch.
                            effectStat = selectedUnit.distanceModifier(tile, attackPreviewTile);
                            if (effectStat != 0)
                            {
                                UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                bonusTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_DISTANCE");
                                bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                numAttackBonuses++;
                            }

                            // For each trait of the defender's unit type, each attacker effect can
                            // add up to three rows, all indexed by the trait id: a general trait
                            // modifier, an attack-only one, and a melee-only one for melee
                            // attackers. With 2 traits and 3 effects that is up to 18 rows.
                            foreach (UnitTraitType unitTrait in attackPreviewUnit.info().maeUnitTrait)
                            {
                                foreach (EffectUnitType effect in selectedUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).maiUnitTraitModifier[(int)unitTrait];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, selectedUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }

                                    // The attack-only trait array gets its own row with a label
                                    // naming the trait. The general trait row above is labelled
                                    // with the effect instead.
                                    effectStat = Infos.effectUnit(effect).maiUnitTraitModifierAttack[(int)unitTrait];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_TRAIT_BONUS_VERSUS", HelpText.buildUnitTraitLinkVariable(unitTrait));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                        numAttackBonuses++;
                                    }

                                    if (selectedUnit.info().mbMelee)
                                    {
                                        // The melee trait array is read only when the attacker's
                                        // unit type is melee.
                                        effectStat = Infos.effectUnit(effect).maiUnitTraitModifierMelee[(int)unitTrait];
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_TRAIT_BONUS_MELEE_VERSUS", HelpText.buildUnitTraitLinkVariable(unitTrait));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(effectStat, true));

                                            numAttackBonuses++;
                                        }
                                    }
                                }
                            }

                            // The mirror case for the defender: traits of the attacker's unit type
                            // index the defender's effects, using the defense-only array. The
                            // melee check still tests the attacker's unit type, since it is the
                            // attack that is melee.
                            foreach (UnitTraitType unitTrait in selectedUnit.info().maeUnitTrait)
                            {
                                foreach (EffectUnitType effect in attackPreviewUnit.getEffectUnits())
                                {
                                    effectStat = Infos.effectUnit(effect).maiUnitTraitModifier[(int)unitTrait];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.SetTEXT("Label", TextManager, HelpText.buildEffectUnitLinkVariable(effect, attackPreviewUnit));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }

                                    effectStat = Infos.effectUnit(effect).maiUnitTraitModifierDefense[(int)unitTrait];
                                    if (effectStat != 0)
                                    {
                                        UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                        bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_TRAIT_BONUS_VERSUS", HelpText.buildUnitTraitLinkVariable(unitTrait));
                                        bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                        numDefenseBonuses++;
                                    }

                                    if (selectedUnit.info().mbMelee)
                                    {
                                        effectStat = Infos.effectUnit(effect).maiUnitTraitModifierMelee[(int)unitTrait];
                                        if (effectStat != 0)
                                        {
                                            UIAttributeTag bonusTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);

                                            bonusTag.Label = TEXT("TEXT_HELPTEXT_UNIT_ATTACK_PREVIEW_UNIT_TRAIT_BONUS_MELEE_VERSUS", HelpText.buildUnitTraitLinkVariable(unitTrait));
                                            bonusTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(effectStat, true));

                                            numDefenseBonuses++;
                                        }
                                    }
                                }
                            }

                            // The attack total is appended after every attacker modifier, so it is
                            // always the last attack row except for the critical-chance row below.
                            attackStrength = selectedUnit.attackUnitStrength(tile, attackPreviewUnit.tile(), attackPreviewUnit, true);
                            UIAttributeTag attackTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);
                            attackTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_ATTACK");
                            attackTag.SetTEXT("Value", TextManager, HelpText.buildAttackValueLinkVariable(attackStrength, false));

                            numAttackBonuses++;

                            // The attacker's critical chance gets a row only when it is above 0.
                            // The value shows the immune text if criticalChanceVs returns 0 for
                            // this defender; otherwise buildPercentTextValue formats the chance. A
                            // chance of 15 against an immune defender still shows the immune text.
                            int criticalChance = selectedUnit.criticalChance();
                            if (criticalChance > 0)
                            {
                                UIAttributeTag criticalTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-Bonus", numAttackBonuses);

                                criticalTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_CRITICAL_CHANCE");
                                criticalTag.SetTEXT("Value", TextManager, selectedUnit.criticalChanceVs(attackPreviewUnit) == 0 ? TEXTVAR_TYPE("TEXT_UI_UNIT_ATTACK_PREVIEW_IMMUNE") : HelpText.buildPercentTextValue(criticalChance, 0));

                                numAttackBonuses++;
                            }


                            // The defense total ends the defense list and uses the same
                            // defendUnitStrength call as the header and the base check.
                            int defenseStrength = attackPreviewUnit.defendUnitStrength(attackPreviewTile, selectedUnit, true);
                            UIAttributeTag defenseTag = mSelectedPanel.GetSubTag("-UnitAttackPreview-EnemyUnit-Bonus", numDefenseBonuses);
                            defenseTag.Label = TEXT("TEXT_UI_UNIT_ATTACK_PREVIEW_DEFENSE");
                            defenseTag.SetTEXT("Value", TextManager, HelpText.buildDefenseValueLinkVariable(defenseStrength, false));

                            numDefenseBonuses++;


                            // The header attack strength repeats the attack total row's value.
                            mSelectedPanel.SetTEXT("Unit-AttackStrength", TextManager, HelpText.buildAttackValueLinkVariable(selectedUnit.attackUnitStrength(tile, attackPreviewUnit.tile(), attackPreviewUnit, true), false));
                        }
                                            
                            
                        // Everything from here runs for every outcome, including when neither
                        // branch ran.
                        mSelectedPanel.SetTEXT("UnitAttackPreview-Name", TextManager, HelpText.buildUnitNameVariable(selectedUnit, Game));

                        // For a city target, counter-attack damage gets null as the unit, so only
                        // the target tile is passed. When there is no target at all,
                        // attackPreviewUnit is also null at this point.
                        int counterAttackDamage = selectedUnit.getCounterAttackDamage(bDamageCity ? null : attackPreviewUnit, attackPreviewTile);
                        mSelectedPanel.SetInt("Unit-DamagePreviewHP", counterAttackDamage);
                        // The damage text key is left empty when the damage is 0, and
                        // Unit-IsDamage tracks the same test.
                        mSelectedPanel.SetKey("Unit-DamagePreviewText", counterAttackDamage != 0 ? TEXT("TEXT_GAME_UNIT_ATTACK_DAMAGE", TEXTVAR(counterAttackDamage)) : "");
                        mSelectedPanel.SetBool("Unit-IsDamage", counterAttackDamage != 0);

                        // HP and damage come from whichever branch ran; without a target they are
                        // all 0.
                        mSelectedPanel.SetInt("EnemyUnit-CurrentHP", enemyCurrentHP);
                        mSelectedPanel.SetInt("EnemyUnit-MaxHP", enemyMaxHP);
                        mSelectedPanel.SetInt("EnemyUnit-DamagePreviewHP", damage);
                        mSelectedPanel.SetKey("EnemyUnit-DamagePreviewText", damage != 0 ? TEXT("TEXT_GAME_UNIT_ATTACK_DAMAGE", TEXTVAR(damage)) : "");
                        mSelectedPanel.SetBool("EnemyUnit-IsDamage", damage != 0);

                        // The critical flag depends only on the defender's chance read in the unit
                        // branch, so it is false for every city target.
                        mSelectedPanel.SetBool("EnemyUnit-Critical-IsActive", (critical > 0));

                        // The counts are written last, after every row has been added, and equal
                        // the number of sub-tag slots filled in each list during this call.
                        mSelectedPanel.SetInt("Bonus-Count", numAttackBonuses);
                        mSelectedPanel.SetInt("EnemyUnit-Bonus-Count", numDefenseBonuses);
                    }
                    
                }
            }
        }
    }
}
