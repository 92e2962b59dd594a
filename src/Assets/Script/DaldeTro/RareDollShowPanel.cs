/*
 * Presents one collection doll with its earn value and plays an unlock reveal on it. SetInfo looks
 * the doll up by key in JsonConfigManager, instantiates its prefab from Resources under DollRoot,
 * and wraps it in a DollsShowItem that blackens its lock image and hides its selection mark.
 * SetInfo also records the real time; once half a second has passed, Update starts the item's
 * two-second fade of the lock and question images. The confirm button rolls the panel back, and
 * OnPanelHide destroys the doll and clears the pending start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace DaldeTro
{
    public class RareDollShowPanel : PanelBase
    {
        int m_iDollKey = 0;

        private Button m_comfirmBtn;                       // 确认按钮
        private Transform m_dollRoot;                       // 娃娃根节点
        private DollsShowItem m_item;                       // 显示用的娃娃
        private Text m_numText;                             // 娃娃加成数
        private Text m_numOutText;                          // 加成数描边
        private Vector3 m_pos = new Vector3(0f, -24 , 0);                      // 位置
        /// <summary>
        /// A value of -1 means no reveal is pending. SetInfo sets it to the current real time, and
        /// Update resets it to -1 after starting the fades.
        /// </summary>
        private float m_fLastTime = -1.0f;
        public RareDollShowPanel()
        {
            Init(PanelLayer.Foreground, PanelType.RareDollShow, BannerAttr.DontNeed);
        }

        public override void Init()
        {
            base.Init();

            m_comfirmBtn = transform.Find("ComfirmBtn").GetComponent<Button>();
            m_dollRoot = transform.Find("DollRoot");
            m_numText = transform.Find("Earn").GetComponent<Text>();
            m_numOutText = transform.Find("Earn/NumText").GetComponent<Text>();
            m_item = null;
            
            m_comfirmBtn.onClick.RemoveAllListeners();
            m_comfirmBtn.onClick.AddListener(() => 
            {
                Singleton<UIControlManager>.Instance.RollBack(this);
            });
        }

        public override void OnPanelHide()
        {
            base.OnPanelHide();
            m_item.Remove();
            m_fLastTime = -1.0f;
        }

        public void SetInfo(int dollKey)
        {
            m_iDollKey = dollKey;
            // Any earlier doll is removed first, so repeated SetInfo calls keep at most one
            // instance under DollRoot.
            if (null != m_item)
            {
                m_item.Remove();
            }

            DollItem dollItem = Singleton<JsonConfigManager>.Instance.getPrefabByDollKey(m_iDollKey);

            // If no prefab exists at the path, the assert fires and Instantiate is given null.
            GameObject obj = GameObject.Instantiate(GetDollsPrefab(dollItem.prefab));
            obj.transform.SetParent(m_dollRoot);
            // Scale and local position are set after parenting, so the 3.4 scale and the (0, -24,
            // 0) offset are relative to DollRoot.
            obj.transform.localScale = Vector3.one * 3.4f;
            obj.transform.GetComponent<RectTransform>().localPosition = m_pos;

            m_numText.text = dollItem.earn.ToString();
            m_numOutText.text = m_numText.text;

            m_item = new DollsShowItem(obj.transform);
            m_fLastTime = Time.realtimeSinceStartup;
        }

        private GameObject GetDollsPrefab(string prefab)
        {
            string path = "Prefabs/CollectionDolls/" + prefab;
            GameObject obj = Resources.Load<GameObject>(path);
            HDebug.Assert(null != obj, "No Doll's Prefab, prefab Is" + prefab);
            return obj;
        }

        void Update() 
        {
            // Time.realtimeSinceStartup is used, so the half-second delay still passes when
            // Time.timeScale is 0.
            if (m_fLastTime > 0f && Time.realtimeSinceStartup - m_fLastTime > 0.5f) 
            {
                m_item.Start();
                m_fLastTime = -1.0f;
            }
        }

        /// <summary>
        /// Holds one instantiated doll and the tweens that fade its lock overlay. Remove kills
        /// those tweens before destroying the object.
        /// </summary>
        private class DollsShowItem
        {
            private GameObject m_obj;
            private Image m_locked;
            private Image m_question;
            private Transform m_selectedImg;

            private Tween m_tween = null;
            private Tween m_questiontween = null;
            public DollsShowItem(Transform trans) {
                m_obj = trans.gameObject;

                m_locked = trans.Find("locked").GetComponent<Image>();
                m_locked.color = Color.black;

                m_question = trans.Find("locked/Image").GetComponent<Image>();
                m_question.color = Color.white;

                m_selectedImg = trans.Find("selected");
                m_selectedImg.gameObject.SetActive(false);
            }

            public void Remove() 
            {
                if (null != m_tween)
                {
                    m_tween.Kill();
                }
                if (null != m_questiontween)
                {
                    m_questiontween.Kill();
                }
                m_question = null;
                m_locked = null;
                m_selectedImg = null;
                GameObject.Destroy(m_obj);
            }

            public void Start()
            {
                // Any running tween is killed before a new one is assigned, so calling Start twice
                // does not leave two tweens writing the same color.
                if (null != m_tween)
                {
                    m_tween.Kill();
                }

                // Fades the lock image's alpha to 0 over 2 seconds and keeps its RGB. The question
                // mark below fades the same way.
                m_tween = DOTween.ToAlpha(() => m_locked.color, value => m_locked.color = value, 0.0f, 2.0f);

                if (null != m_questiontween)
                {
                    m_questiontween.Kill();
                }

                m_questiontween = DOTween.ToAlpha(() => m_question.color, value => m_question.color = value, 0.0f, 2.0f);
            }
        }
    }
}
