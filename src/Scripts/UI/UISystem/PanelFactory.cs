/*
 * Creates a panel instance for a PanelType: the prefab is loaded from Resources once and cached in
 * a static table, instantiated inactive under the DollClient transform, and its IPanelControl
 * component is returned.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeTro
{
    public class PanelFactory
    {
        public class PanelPrefabUnion : RalriDor.Union<GameObject>
        {
            static PanelPrefabUnion()
            {
                s_iMaxCnt = 31;
            }
        }
        private static PanelPrefabUnion m_allLoadedUIPrefabs = new PanelPrefabUnion();
        private static Transform m_uiParent = null;

        public static IPanelControl Create(PanelType type)
        {
            GameObject prefab = m_allLoadedUIPrefabs[(int)type];
            if (prefab == null)
            {
                // The path comes from the enum name, so PanelType.Main loads
                // Prefabs/UI/Panel/Main.
                prefab = Resources.Load("Prefabs/UI/Panel/" + type.ToString()) as GameObject;
                m_allLoadedUIPrefabs[(int)type] = prefab;
            }
            HDebug.Log(prefab.ToString());
            GameObject goPanel = UnityEngine.Object.Instantiate(prefab);
            // Left inactive so the caller's Init and show calls decide when it appears.
            goPanel.SetActive(false);

            if(m_uiParent == null)
            {
                // Looked up by name once and cached for later calls.
                m_uiParent = GameObject.Find("DollClient").transform;
            }
            goPanel.transform.SetParent(m_uiParent);
            IPanelControl ctrl = goPanel.GetComponent<IPanelControl>();

            return ctrl;
        }
    }
}
