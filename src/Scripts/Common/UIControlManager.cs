/*
 * Manages panel navigation with one stack of opened panels per PanelLayer and a lazily filled
 * table of panel instances indexed by PanelType. JumpToPanel pushes onto the target's layer stack,
 * hides the old top and shows the new one; RollBack pops only the top panel and re-shows the one
 * beneath with its stored data. After either, BannerCtrl works out banner visibility from the
 * Main, Second and SystemTips stacks. Panel types at or after Rank pause the game while shown.
 * Init must run before any jump because it allocates the stacks; Clear destroys every panel and
 * empties them.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using RalriDor;


namespace DaldeTro
{
    /// <summary>
    /// Keeps the open-time arguments beside the type so a rollback can show the panel again with
    /// the same data.
    /// </summary>
    struct PanelInfo
    {
        public PanelType type;
        public object[] data;

        public PanelInfo(PanelType t, object[] d)
        {
            type = t;
            data = d;
        }

        public void UpdateData(object[] d)
        {
            data = d;
        }
    }

    /// <summary>
    /// Nine slots, one stack per layer index.
    /// </summary>
    class PanelStackUnion : Union<Stack<PanelInfo>>
    {
        static PanelStackUnion()
        {
            s_iMaxCnt = 9;
        }
    }

    public class UIControlManager : Singleton<UIControlManager>
    {
        /// <summary>
        /// Sort order is layer index times this, e.g. layer 2 gives 4000, so higher layers draw
        /// above lower ones.
        /// </summary>
        public readonly int m_iLayerSpacing = 2000;

        private PanelStackUnion m_layerUIStack = new PanelStackUnion();
        private PanelUnion m_allCreatedPan = new PanelUnion();

        #region 接口函数

        public override void Init()
        {
            for (int i = 0; i < Union<Stack<PanelInfo>>.s_iMaxCnt; ++i)
            {
                // Every slot is filled here, so later code indexes stacks without null checks.
                m_layerUIStack[i] = new Stack<PanelInfo>(10);
            }
        }

        public T JumpToPanel<T>(PanelType toType, params object[] data)
            where T : IPanelControl
        {
            return (T)JumpToPanel(toType, data);
        }

        public IPanelControl JumpToPanel(PanelType toType, params object[] data)
        {
            if (toType != PanelType.None)
            {
                IPanelControl toCtrl = GetPanel<IPanelControl>(toType);
                if (toCtrl != null)
                {
                    // A panel that refuses to show leaves the stacks untouched and the call
                    // returns null.
                    bool bCanJump = toCtrl.CanShowPanel();
                    if (!bCanJump)
                    {
                        return null;
                    }

                    PanelLayer layer = toCtrl.GetPanelLayer();
                    Stack<PanelInfo> layerUIStack = m_layerUIStack[(int)layer];

                    PanelType fromType = PanelType.None;
                    if (layerUIStack.Count() != 0)
                    {
                        fromType = layerUIStack.Top().type;
                    }

                    // 如果栈顶的ui和当前ui是同一类型
                    if (fromType == toType)
                    {
                        //重新绑定栈顶ui数据为新打开ui数据
                        layerUIStack.Top().UpdateData(data);
                        //显示栈顶ui 并不执行对应的隐藏逻辑
                        ShowPanel(toCtrl, false, data);

                        // Reopening the current top only refreshes its data and display; nothing
                        // is pushed and the previous panel is not hidden.
                        BannerCtrl(true, layer);
                        return toCtrl;
                    }

                    //往栈里压入一个新的数据
                    layerUIStack.Push(new PanelInfo(toType, data));
                    // The old top is hidden only after the new entry is pushed; a pausing old top
                    // releases the pause first.
                    if (fromType != PanelType.None)
                    {
                        if (fromType >= PanelType.Rank)
                        {
                            MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
                        }
                        LeavePanel(fromType);
                    }

                    ShowPanel(toCtrl, false, data);
                    // Sort order is set on every push so a reused instance moves to its layer's
                    // depth.
                    toCtrl.SetCanvasOrder((int)layer * m_iLayerSpacing);
                    BannerCtrl(true, layer);

                    // Pause is applied after showing, so only panels at or after Rank stop the
                    // game.
                    if (toType >= PanelType.Rank)
                    {
                        MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                    }

                    return toCtrl;
                }
            }

            return null;
        }

        private void BannerCtrl(bool isJumpTo, PanelLayer layer)
        {
            // Every panel that is not DontCare overwrites the decision, so the last one walked
            // across Main, then Second, then SystemTips wins; with none, the banner is hidden.
            // Example: Main holds a Need panel and Second a DontNeed panel, so the banner hides.
            IPanelControl bannerCtrl = GetPanel<IPanelControl>(PanelType.Banner);

            Stack<PanelInfo> layerUIStack;
            PanelInfo pInfo;
            IPanelControl tmpCtrl;
            bool bChangeBanner = false;

            layerUIStack = m_layerUIStack[(int)PanelLayer.Message];
            if (layerUIStack.Count() > 0 && isJumpTo && layer == PanelLayer.Announce) // 提示打开的时候 层提示里有界面
            {
                return;
            }

            layerUIStack = m_layerUIStack[(int)PanelLayer.Main];
            if (layerUIStack != null)
            {
                for (int i = 0; i < layerUIStack.Count(); ++i)
                {
                    pInfo = layerUIStack.GetItem(i);

                    tmpCtrl = GetPanel<IPanelControl>(pInfo.type);
                    if (tmpCtrl.GetBannerAttr() == BannerAttr.DontCare)
                    {
                        continue;
                    }
                    if (tmpCtrl.GetBannerAttr() == BannerAttr.DontNeed)
                    {
                        bChangeBanner = false;
                    }
                    else if(tmpCtrl.GetBannerAttr() == BannerAttr.Need)
                    {
                        bChangeBanner = true;
                    }
                }
            }

            layerUIStack = m_layerUIStack[(int)PanelLayer.Second];
            if (layerUIStack != null)
            {
                for (int i = 0; i < layerUIStack.Count(); ++i)
                {
                    pInfo = layerUIStack.GetItem(i);

                    tmpCtrl = GetPanel<IPanelControl>(pInfo.type);
                    if (tmpCtrl.GetBannerAttr() == BannerAttr.DontCare)
                    {
                        continue;
                    }
                    if (tmpCtrl.GetBannerAttr() == BannerAttr.DontNeed)
                    {
                        bChangeBanner = false;
                    }
                    else if (tmpCtrl.GetBannerAttr() == BannerAttr.Need)
                    {
                        bChangeBanner = true;
                    }
                    
                }
            }

            layerUIStack = m_layerUIStack[(int)PanelLayer.SystemTips];
            if (layerUIStack != null)
            {
                for (int i = 0; i < layerUIStack.Count(); ++i)
                {
                    pInfo = layerUIStack.GetItem(i);

                    tmpCtrl = GetPanel<IPanelControl>(pInfo.type);
                    if (tmpCtrl != null)
                    {
                        if (tmpCtrl.GetBannerAttr() == BannerAttr.DontCare)
                        {
                            continue;
                        }
                        if (tmpCtrl.GetBannerAttr() == BannerAttr.DontNeed)
                        {
                            bChangeBanner = false;
                        }
                        else if (tmpCtrl.GetBannerAttr() == BannerAttr.Need)
                        {
                            bChangeBanner = true;
                        }
                    }
                }
            }

            if (bannerCtrl != null)
            {
                if (bChangeBanner)
                {
                    bannerCtrl.OnPanelShow();
                }
                else
                {
                    bannerCtrl.OnPanelHide();
                }
            }
        }

        public bool RollBack(PanelType type)
        {
            // autoCreate is false so a panel never opened is not instantiated just to close it.
            IPanelControl tmpCtrl = GetPanel<IPanelControl>(type, false);
            if (tmpCtrl == null)    // 没有创建使用过相应界面
            {
                return false;
            }

            PanelLayer layer = tmpCtrl.GetPanelLayer();
            Stack<PanelInfo> layerUIStack = m_layerUIStack[(int)layer];
            if (layerUIStack.Count() == 0)
            {
                return false;
            }

            // Only the top of a layer can be rolled back; otherwise an error is logged and the
            // stack is left as is.
            if (tmpCtrl.GetPanelType() != layerUIStack.Top().type)
            {
                HDebug.LogError("cant leave panel " + tmpCtrl.GetPanelType());
                return false;
            }

            // Hidden before popping; the panel below is re-shown with bRollBack true and the data
            // it was opened with.
            LeavePanel(tmpCtrl);
            layerUIStack.Pop();

            if (layerUIStack.Count() != 0)
            {
                PanelInfo preTopInfo = layerUIStack.Top();
                IPanelControl preCtrl = GetPanel<IPanelControl>(preTopInfo.type);
                if (preCtrl != null)
                {
                    if (preTopInfo.type >= PanelType.Rank)
                    {
                        MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                    }
                    ShowPanel(preCtrl, true, preTopInfo.data);
                }
            }

            // Announce layer rollbacks leave the banner unchanged.
            if (layer != PanelLayer.Announce)
            {
                BannerCtrl(false, layer);
            }

            if(type >= PanelType.Rank)
            {
                MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
            }

            return true;
        }

        public bool RollBack(IPanelControl ctrl)
        {
            // Same steps as the PanelType overload, using the given instance without a lookup.
            PanelLayer layer = ctrl.GetPanelLayer();
            Stack<PanelInfo> layerUIStack = m_layerUIStack[(int)layer];

            if (layerUIStack.Count() == 0)
            {
                return false;
            }

            if (ctrl.GetPanelType() != layerUIStack.Top().type)
            {
                HDebug.LogError("cant leave panel " + ctrl.GetPanelType());
                return false;
            }

            LeavePanel(ctrl);
            layerUIStack.Pop();

            if (layerUIStack.Count() != 0)
            {
                PanelInfo preTopInfo = layerUIStack.Top();
                IPanelControl preCtrl = GetPanel<IPanelControl>(preTopInfo.type);
                if (preCtrl != null)
                {
                    if (preTopInfo.type >= PanelType.Rank)
                    {
                        MonoSingleton<GameFrameWork>.Instance.SetGamePause(true);
                    }
                    ShowPanel(preCtrl, true, preTopInfo.data);
                }
            }

            if (layer != PanelLayer.Announce)
            {
                BannerCtrl(false, layer);
            }

            if (ctrl.GetPanelType() >= PanelType.Rank)
            {
                MonoSingleton<GameFrameWork>.Instance.SetGamePause(false);
            }

            return true;
        }

        public T GetPanel<T>(PanelType type, bool autoCreate = true)
        {
            // Instances are created on first request, Init is called once, and the instance is
            // stored for reuse; with autoCreate false an unopened type gives null.
            IPanelControl ctrl = m_allCreatedPan[(int)type];
            if (ctrl == null && autoCreate)
            {
                ctrl = PanelFactory.Create(type);
                ctrl.Init();
                m_allCreatedPan[(int)type] = ctrl;
                m_allCreatedPan.Count += 1;
            }

            return (T)ctrl;
        }

        private void ShowPanel(PanelType type, bool bRollBack, params object[] data)
        {
            IPanelControl ctrl = GetPanel<IPanelControl>(type);

            ShowPanel(ctrl, bRollBack, data);
        }

        private void ShowPanel(IPanelControl ctrl, bool bRollBack, params object[] data)
        {
            // BeforePanelShow gets the data and the rollback flag before OnPanelShow runs.
            ctrl.BeforePanelShow(bRollBack, data);
            ctrl.OnPanelShow();
        }

        private void LeavePanel(PanelType type)
        {
            IPanelControl ctrl = GetPanel<IPanelControl>(type);

            LeavePanel(ctrl);
        }

        private void LeavePanel(IPanelControl ctrl)
        {
            ctrl.OnPanelHide();
        }

        public void Clear()
        {
            for (int i = 0; i < Union<IPanelControl>.s_iMaxCnt; ++i)
            {
                // Each instance is hidden if visible, released, then destroyed; afterwards
                // GetPanel creates fresh instances.
                if (m_allCreatedPan[i] != null)
                {
                    if (m_allCreatedPan[i].IsVisible())
                    {
                        m_allCreatedPan[i].OnPanelHide();
                    }
                    m_allCreatedPan[i].OnPanelRelease();
                    m_allCreatedPan[i].Destroy();
                }
            }
            m_allCreatedPan.Clear();

            for (int i = 0; i < Union<Stack<PanelInfo>>.s_iMaxCnt; ++i)
            {
                m_layerUIStack[i].Clear();
            }
        }
        #endregion 接口函数

        /// <summary>
        /// 31 slots, indexed by (int)PanelType.
        /// </summary>
        class PanelUnion : Union<IPanelControl>
        {
            static PanelUnion()
            {
                s_iMaxCnt = 31;
            }
        }

        private class PanelDataUnion : Union<object[]>
        {
            static PanelDataUnion()
            {
                s_iMaxCnt = 31;
            }
        }
    }
}
