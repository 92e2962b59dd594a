/*
 * Tracks the tutorial guides. Finished guides are kept as bits of one int, read from and saved to
 * DataManager's GuideFlag, with each GuideType value used as its own mask. At most one guide is
 * active. Init and CheckGuide pick the first GuideType, in enum order, that is unfinished and
 * passes CheckCanGuide, and build it through GuideFactory. A GuideBase walks its fixed step list
 * as callers confirm each step, and reaching the last step finishes the guide, which sets its bit
 * and clears the active guide.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalriDor
{
    //引导数据表
    public class PlayerGuide : Singleton<PlayerGuide>
    {
        /// <summary>
        /// Maps each listed guide type to its ordered steps; the last entry in each list is the
        /// step that triggers End. Any other type yields null.
        /// </summary>
        class GuideFactory
        {
            public static IGuide Create(GuideType t)
            {
                switch (t)
                {
                    case GuideType.BasicGuide:
                        return new GuideBase<BasicGuideStep>(GuideType.BasicGuide,
                           BasicGuideStep.StartGame,
                           BasicGuideStep.Drag,
                           BasicGuideStep.BuyClaw,
                           BasicGuideStep.MoveClaw,
                           BasicGuideStep.Finished);
                    case GuideType.RareDollGuide:
                        return new GuideBase<RareDollGuideStep>(GuideType.RareDollGuide, RareDollGuideStep.StartGame,
                            RareDollGuideStep.CatchRareDoll,
                            RareDollGuideStep.Finished);
                    case GuideType.UpgradeClawGuide:
                        return new GuideBase<UpgradeClawGuideStep>(GuideType.UpgradeClawGuide, UpgradeClawGuideStep.StartGame,
                            UpgradeClawGuideStep.CatchChip,
                            UpgradeClawGuideStep.ClickEnhancBtn,
                            UpgradeClawGuideStep.ClickEnhancClaw,
                            UpgradeClawGuideStep.ShowText,
                            UpgradeClawGuideStep.UnlockChip,
                            UpgradeClawGuideStep.Finished);
                    case GuideType.UpgradeMachineGuide:
                        return new GuideBase<UpgradeMachineGuideStep>(GuideType.UpgradeMachineGuide,
                            UpgradeMachineGuideStep.OpenMenu,
                            UpgradeMachineGuideStep.ClickMachine,
                            UpgradeMachineGuideStep.ClickUpgrade,
                            UpgradeMachineGuideStep.Finished);
                    case GuideType.EggGuide:
                        return new GuideBase<EggGuideStep>(GuideType.EggGuide,
                            EggGuideStep.CatchEgg,
                            EggGuideStep.ClickEgg,
                            EggGuideStep.Finished);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Holds the guide's step values of T in order; m_iCurGuideStep indexes the current one.
        /// </summary>
        public class GuideBase<T> : EnhanceClass<IGuideNotify<T>>, IGuide<T> where T : struct
        {
            List<T> m_guideSteps;

            GuideType m_eGuideType = GuideType.BasicGuide;
            public GuideBase(GuideType t, params T[] steps)
            {
                m_eGuideType = t;
                m_guideSteps = new List<T>(steps);
            }

            GuideType IGuide.GetGuideType()
            {
                return m_eGuideType;
            }

            int m_iCurGuideStep;

            T IGuide<T>.GetStep()
            {
                return m_guideSteps[m_iCurGuideStep];
            }

            /// <summary>
            /// Starting at -1 makes the StepNext call land on index 0, so Begin notifies the first
            /// step before reporting Started. For RareDollGuide that first step is StartGame.
            /// </summary>
            void IGuide.Begin()
            {
                m_iCurGuideStep = -1;
                ((IGuide)this).StepNext();
                Singleton<ReportManager>.Instance.Report(ReportType.PlayerGuide, m_eGuideType, PlayerGuideFlag.Started);
            }

            void IGuide.StepNext()
            {
                m_iCurGuideStep++;
                // Calls NotifyStep with the new step through the inherited Invoke. Reaching the
                // last index ends the guide at once. In BasicGuide's five steps, advancing from
                // MoveClaw to Finished notifies Finished and then calls End.
                Invoke("NotifyStep", (this as IGuide<T>).GetStep());
                //最后一步
                if (m_iCurGuideStep == m_guideSteps.Count - 1)
                {
                    ((IGuide)this).End();
                }
            }

            /// <summary>
            /// FinishGuide saves the bit and clears the current guide, so after End this object is
            /// no longer PlayerGuide's active guide.
            /// </summary>
            void IGuide.End()
            {
                Singleton<PlayerGuide>.Instance.FinishGuide(m_eGuideType);
                Singleton<ReportManager>.Instance.Report(ReportType.PlayerGuide, m_eGuideType, PlayerGuideFlag.Completed);
            }
        }

        /// <summary>
        /// Bit set of finished guides. A type counts as finished when all bits of its value are
        /// set.
        /// </summary>
        int m_iNewPlayerFlag;
        IGuide m_curGuide;

        /// <summary>
        /// Load runs first so the scan below sees which guides are finished.
        /// </summary>
        public override void Init()
        {
            Load();
            m_curGuide = null;
            var itemVals = System.Enum.GetValues(typeof(GuideType));
            foreach (var val in itemVals)
            {
                // Picks the first type in enum order that is unfinished and eligible. With a flag
                // of 1, a type valued 1 is skipped and a type valued 2 is considered.
                if (((int)val & m_iNewPlayerFlag) != (int)val && this.CheckCanGuide((GuideType)val))
                {
                    m_curGuide = GuideFactory.Create((GuideType)val);
                    break;
                }
            }
        }

        /// <summary>
        /// BasicGuide is always eligible. The others need the stored Level to equal exactly 2 for
        /// RareDoll, 3 for UpgradeClaw, 4 for Egg or 6 for UpgradeMachine. Any other type returns
        /// false.
        /// </summary>
        bool CheckCanGuide(GuideType t)
        {
            switch (t)
            {
                case GuideType.BasicGuide:
                    return true;
                case GuideType.RareDollGuide:
                    var roundIndex = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (roundIndex == 2)
                    {
                        return true;
                    }
                    break;
                case GuideType.UpgradeClawGuide:
                    var roundIndex1 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (roundIndex1 == 3)
                    {
                        return true;
                    }
                    break;
                case GuideType.UpgradeMachineGuide:
                    var roundIndex2 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (roundIndex2 == 6)
                    {
                        return true;
                    }
                    break;
                case GuideType.EggGuide:
                    var roundIndex3 = (int)Singleton<DataManager>.Instance.Get(ValueType.Level);
                    if (roundIndex3 == 4)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        public int GetFlag()
        {
            return m_iNewPlayerFlag;
        }

        public void Load()
        {
            m_iNewPlayerFlag = (int)Singleton<DataManager>.Instance.Get(ValueType.GuideFlag);
        }

        public bool CheckGuideFinish(GuideType t)
        {
            return (m_iNewPlayerFlag & (int)t) == (int)t;
        }

        /// <summary>
        /// If the level is above 3 and UpgradeClawGuide is unfinished, it is marked finished with
        /// an error log and true is returned. An unfinished BasicGuide returns true only when it is
        /// the current guide. Every other case returns true.
        /// </summary>
        public bool CheckProgress(GuideType t)
        {
            switch (t)
            {
                case GuideType.UpgradeClawGuide:
                    if (!CheckGuideFinish(GuideType.UpgradeClawGuide) && Singleton<DataManager>.Instance.Get(ValueType.Level) > 3)
                    {
                        Debug.LogError("UpgradeClawGuide Error");
                        FinishGuide(t);
                    }
                    return true;
                case GuideType.BasicGuide:
                    if (!CheckGuideFinish(GuideType.BasicGuide))
                    {
                        return GetCurGuideType() == GuideType.BasicGuide;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns default(T) when no guide is active or a different type is active. T must be the
        /// step enum of the guide type passed in, since ret is null otherwise.
        /// </summary>
        public T GetCurStep<T>(GuideType type)
        {
            IGuide<T> ret = m_curGuide as IGuide<T>;
            if (m_curGuide == null || type != m_curGuide.GetGuideType())
            {
                return default(T);
            }
            return ret.GetStep();
        }

        public GuideType GetCurGuideType()
        {
            if (m_curGuide != null)
            {
                return m_curGuide.GetGuideType();
            }
            return GuideType.Default;
        }

        /// <summary>
        /// Does nothing unless the requested type is the one Init or CheckGuide already selected.
        /// </summary>
        public void BeginGuide(GuideType type)
        {
            if (m_curGuide != null && m_curGuide.GetGuideType() == type)
            {
                m_curGuide.Begin();
            }
        }

        /// <summary>
        /// Rescans with the same rule as Init, but only while no guide is active, for example after
        /// FinishGuide cleared it.
        /// </summary>
        public void CheckGuide()
        {
            if (m_curGuide == null)
            {
                var itemVals = System.Enum.GetValues(typeof(GuideType));
                foreach (var val in itemVals)
                {
                    if (((int)val & m_iNewPlayerFlag) != (int)val && this.CheckCanGuide((GuideType)val))
                    {
                        m_curGuide = GuideFactory.Create((GuideType)val);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// ORs the type's bits into the flag, saves the flag through DataManager, and clears the
        /// current guide so CheckGuide can select the next one.
        /// </summary>
        public void FinishGuide(GuideType t)
        {
            m_iNewPlayerFlag |= (int)t;
            Singleton<DataManager>.Instance.SetValue(ValueType.GuideFlag, m_iNewPlayerFlag);
            Debug.LogError("Save:" + m_iNewPlayerFlag);
            m_curGuide = null;
        }

        /// <summary>
        /// Advances only when the active guide uses step type T and sits exactly at step s.
        /// Out-of-order or repeated calls are ignored.
        /// </summary>
        public void Step<T>(T s) where T : struct
        {
            IGuide<T> curGuide = m_curGuide as IGuide<T>;
            if (curGuide != null && curGuide.GetStep().Equals(s))
            {
                m_curGuide.StepNext();
            }
        }

        /// <summary>
        /// Adds a guide-type check before the step match.
        /// </summary>
        public void Step<T>(GuideType type, T step) where T : struct
        {
            if (GetCurGuideType() == type)
            {
                this.Step(step);
            }
        }

        /// <summary>
        /// Handlers attach to the current guide object only. Without a matching active guide the
        /// call is dropped, and a guide created later by CheckGuide starts with none of these
        /// handlers.
        /// </summary>
        public void Regist<T>(IGuideNotify<T> handler) where T : struct
        {
            var obj = m_curGuide as GuideBase<T>;
            if (obj != null)
            {
                obj.Regist(handler);
            }
        }

        public void Deregist<T>(IGuideNotify<T> handler) where T : struct
        {
            var obj = m_curGuide as GuideBase<T>;
            if (obj != null)
            {
                obj.Deregist(handler);
            }
        }
    }
}
