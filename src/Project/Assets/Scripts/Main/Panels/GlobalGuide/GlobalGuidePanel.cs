/*
 * Draws a tutorial overlay: it passes a rectangular hole to the Mask image's material and places a
 * click or slide hint and a halo on that hole. It also shows guide text in one of two bubble
 * styles and offers a text mask button for moving on. Callers open the panel through
 * UIControlManager, then call SetGuideInfo with a screen point and a hole size, and optionally
 * SetTextInfo, HideTextInfo or SetMask. SetGuideInfo moves the four ClickMask rects and the hint
 * objects into centred coordinates. Two timer IDs are shared by the setters and cancelled together
 * in OnPanelHide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DaldeTro;
using RalriDor;

public class GlobalGuidePanel : DaldeTro.PanelBase
{
    GameObject m_Finger;
    GameObject m_horizontalSlide;
    GameObject m_verticalSlide;
    GameObject m_Halo;
    Transform m_textMask;
    Button m_textMaskBtn;
    GameObject m_ContinueObj;

    public enum FingerType
    {
        Click,
        HorizontalSlide,
        VerticalSlide,
        None,
    }

    /// <summary>
    /// Invoked by TextMaskClick; each SetMask call sets it, or clears it to null.
    /// </summary>
    System.Action m_maskClickCB;

    Material m_MaskMat;

    public enum TxtBGShape
    {
        Fish,
        Tips,
    }

    /// <summary>
    /// One text bubble style: the outer MsgMask text and the inner Text child always receive the
    /// same string.
    /// </summary>
    class ShowTextItem
    {
        Transform m_trans;
        Text m_outText;
        Text m_innerTxt;
        public ShowTextItem(Transform trans)
        {
            m_trans = trans;
            m_outText = m_trans.Find("MsgMask").GetComponent<Text>();
            m_innerTxt = m_trans.Find("MsgMask/Text").GetComponent<Text>();
        }
        public void Hide()
        {
            m_trans.gameObject.SetActive(false);
        }
        public void ShowText(string content)
        {
            m_trans.gameObject.SetActive(true);
            m_outText.text = content;
            m_innerTxt.text = m_outText.text;
        }
    }

    /// <summary>
    /// Init fills this with both TxtBGShape values, so the lookup in SetTextInfo always finds its
    /// shape.
    /// </summary>
    Dictionary<TxtBGShape, ShowTextItem> m_dictTextItem = new Dictionary<TxtBGShape, ShowTextItem>();

    ShowTextItem m_currentItem;

    /// <summary>
    /// Four rects, ClickMask1 to ClickMask4; SetGuideInfo places one at each corner of the hole.
    /// </summary>
    List<RectTransform> RectClickMask = new List<RectTransform>();

    /// <summary>
    /// Each ID is reset to 0 once its timer fires. Each timer is cancelled before a new one starts
    /// and again on hide.
    /// </summary>
    int m_iContinueTimerID;
    int m_iTextTimeID;
    GlobalGuidePanel() 
    {
        Init(DaldeTro.PanelLayer.Guide, DaldeTro.PanelType.GlobalGuide);
    }
    public override void Init()
    {
        base.Init();

        m_dictTextItem.Clear();
        m_dictTextItem[TxtBGShape.Fish]= new ShowTextItem(transform.Find("FishBubbleTxt"));
        m_dictTextItem[TxtBGShape.Tips]= new ShowTextItem(transform.Find("GuideTxtLarge"));
        m_Finger = transform.Find("Click").gameObject; 
        m_horizontalSlide = transform.Find("HorizontalSlide").gameObject;
        m_verticalSlide = transform.Find("VerticalSlide").gameObject;
        m_Halo = transform.Find("Halo").gameObject;
        m_ContinueObj= transform.Find("GuideTxtLarge/MsgMask/ContinueText").gameObject;

        m_MaskMat = transform.Find("Mask").GetComponent<Image>().material;

        m_textMask = transform.Find("TextMask");
        m_textMaskBtn = m_textMask.GetComponent<Button>();
        m_textMaskBtn.onClick.RemoveAllListeners();
        m_textMaskBtn.onClick.AddListener(TextMaskClick);

        RectClickMask.Add(transform.Find("ClickMask1").GetComponent<RectTransform>());
        RectClickMask.Add(transform.Find("ClickMask2").GetComponent<RectTransform>());
        RectClickMask.Add(transform.Find("ClickMask3").GetComponent<RectTransform>());
        RectClickMask.Add(transform.Find("ClickMask4").GetComponent<RectTransform>());

        SetRender(m_Finger);
        SetRender(m_horizontalSlide);
        SetRender(m_verticalSlide);
        SetRender(m_Halo);
    }

    void SetRender(GameObject obj)
    {
        Renderer[] renders = obj.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renders.Length; i++)
        {
            // Every renderer under the hint objects gets the Guide layer's base order plus one,
            // e.g. layer value 5 with spacing 100 gives 501, so these renderers sort just above
            // that base.
            renders[i].sortingOrder = (int)DaldeTro.PanelLayer.Guide * Singleton<DaldeTro.UIControlManager>.Instance.m_iLayerSpacing + 1;
        }
    }

    public override void BeforePanelShow(bool bRollback, params object[] data)
    {
        base.BeforePanelShow(bRollback, data);
    }
    public override void OnPanelShow()
    {
        base.OnPanelShow();
    }

    public override void OnPanelHide()
    {
        base.OnPanelHide();        

        // Both pending timers are cancelled, so neither callback touches the panel after it is
        // hidden.
        InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iContinueTimerID);

        InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iTextTimeID);
    }

    public override void OnPanelRelease()
    {
        base.OnPanelRelease();
    }

    /// <summary>
    /// The stored callback is kept until the next SetMask replaces it.
    /// </summary>
    void TextMaskClick()
    {
        if (m_maskClickCB != null)
            m_maskClickCB();
        m_textMask.gameObject.SetActive(false);
        m_ContinueObj.SetActive(false);
    }
    /// <summary>
    /// With time above zero, the button stays disabled for that many seconds (1.5 becomes 1500 ms),
    /// then it is enabled and the continue text appears. Any earlier pending delay is cancelled
    /// first. With time zero or below, the mask is clickable at once.
    /// </summary>
    public void SetMask(float time, System.Action maskClick = null)
    {
        m_textMask.gameObject.SetActive(true);
        m_ContinueObj.SetActive(false);
        m_maskClickCB = maskClick;

        if (time > 0)
        {
            m_textMaskBtn.interactable = false;
            InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iContinueTimerID);

            m_iContinueTimerID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, (int)(time * 1000), (int seq) =>
            {
                m_textMaskBtn.interactable = true;
                m_ContinueObj.SetActive(true);
                m_iContinueTimerID = 0;
            }, this);
        }
        else
        {
            m_textMaskBtn.interactable = true;
        }
    }

    /// <summary>
    /// Only one bubble is visible at a time. A positive time hides the bubble again after that many
    /// seconds; zero or less keeps it until HideTextInfo or the next call.
    /// </summary>
    public void SetTextInfo(TxtBGShape shape,string content, float time)
    {
        if (m_currentItem != null)
        {
            m_currentItem.Hide();
        }

        InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iTextTimeID);

        m_currentItem = m_dictTextItem[shape];
        m_currentItem.ShowText(content);

        if (time > 0)
            m_iTextTimeID = InnerTimerHelper.AddTimer(Singleton<TimerManager>.Instance, (int)(time * 1000), (int seq) =>
                                                             {
                                                                 HideTextInfo();
                                                                 m_iTextTimeID = 0;
                                                             }, this);
    }

    /// <summary>
    /// Expects an earlier SetTextInfo to have set m_currentItem, since it starts unset.
    /// </summary>
    public void HideTextInfo()
    {
        InnerTimerHelper.RemoveTimer(Singleton<TimerManager>.Instance, ref m_iTextTimeID);
        m_currentItem.Hide();
    }
    /// <summary>
    /// 屏幕坐标
    /// </summary>
    /// <param name="point"></param>
    /// <param name="fingerType"></param>
    public void SetGuideInfo(Vector4 point,FingerType fingerType,bool needHalo = true)
    {
        // Stays at zero when point is Vector4.zero, so the hint and halo then sit at the anchored
        // origin.
        Vector2 RealPoint = Vector2.zero;
        m_ContinueObj.SetActive(false);
        // x and y hold a screen position, z and w hold the hole's width and height, and an
        // all-zero point means no hole.
        if (point != Vector4.zero)
        {
            Vector2 coverageSize = CommonMethod.GetScreenSize();
            // Rescales so the height spans 2436 units and the width keeps the screen's aspect.
            // E.g. a 540x1218 screen gives xAxleMax 1080, and the point (270, 609) maps to (540,
            // 1218).
            float xAxleMax = 2436f * coverageSize.x / coverageSize.y;

            Vector2 UIRealPoint = new Vector2(xAxleMax * point.x / coverageSize.x, 2436f * point.y / coverageSize.y);

            Vector2 UIMaskSize = new Vector2(point.z,point.w);


            // Hole bounds as fractions of that space, with z and w used without rescaling.
            // Continuing the example with a 200x100 hole: minX is about 0.407, maxX 0.593, minY
            // 0.479 and maxY 0.521.
            float minX = (UIRealPoint.x - UIMaskSize.x/2)/xAxleMax;
            float maxX = (UIRealPoint.x + UIMaskSize.x / 2)/xAxleMax;
            float minY = (UIRealPoint.y - UIMaskSize.y / 2)/2436;
            float maxY = (UIRealPoint.y + UIMaskSize.y / 2)/2436;

            m_MaskMat.SetFloat("_MinX",minX);
            m_MaskMat.SetFloat("_MaxX", maxX);
            m_MaskMat.SetFloat("_MinY", minY);
            m_MaskMat.SetFloat("_MaxY", maxY);

           

            // Moves the origin to the centre of the space, so the example point (540, 1218)
            // becomes (0, 0).
            RealPoint = new Vector2(UIRealPoint.x - xAxleMax / 2, UIRealPoint.y - 2436/2);

            float UIMinX = RealPoint.x - UIMaskSize.x / 2;
            float UIMaxX = RealPoint.x + UIMaskSize.x / 2;
            float UITMinY = RealPoint.y - UIMaskSize.y / 2;
            float UITMaxY = RealPoint.y + UIMaskSize.y / 2;

            
            // Each click mask is anchored at one corner of the hole and pushed 2000 units along
            // both axes, each in a different diagonal direction.
            Vector2 widthOffset = new Vector2(2000, 2000);
            Vector2 heightOffset = new Vector2(2000, 2000);
            RectClickMask[0].anchoredPosition = new Vector2(UIMinX, UITMinY)+ new Vector2(-widthOffset.x, heightOffset.y);
            RectClickMask[1].anchoredPosition = new Vector2(UIMinX, UITMaxY) + new Vector2(widthOffset.x, heightOffset.y);
            RectClickMask[2].anchoredPosition = new Vector2(UIMaxX, UITMaxY) + new Vector2(widthOffset.x, -heightOffset.y);
            RectClickMask[3].anchoredPosition = new Vector2(UIMaxX, UITMinY) + new Vector2(-widthOffset.x, -heightOffset.y);
        }
        else
        {
            // With no hole all four bounds are zero, and the click masks keep their previous
            // positions.
            m_MaskMat.SetFloat("_MinX", 0);
            m_MaskMat.SetFloat("_MaxX", 0);
            m_MaskMat.SetFloat("_MinY", 0);
            m_MaskMat.SetFloat("_MaxY", 0);
        }        

        SetFinger(fingerType, RealPoint);

        if (needHalo)
        {
            m_Halo.SetActive(true);
            m_Halo.GetComponent<RectTransform>().anchoredPosition = RealPoint;
        }
        else
        {
            m_Halo.SetActive(false);
        }

    }

    /// <summary>
    /// Shows only the hint object for the given type and moves it to the point; None hides all
    /// three and moves none.
    /// </summary>
    void SetFinger(FingerType fingerType,Vector2 UIRealPoint)
    {
        switch (fingerType)
        {
            case FingerType.Click:
                m_Finger.SetActive(true);
                m_horizontalSlide.SetActive(false) ;
                m_verticalSlide.SetActive(false);
                m_Finger.GetComponent<RectTransform>().anchoredPosition = UIRealPoint;
                break;
            case FingerType.HorizontalSlide:
                m_Finger.SetActive(false);
                m_horizontalSlide.SetActive(true);
                m_verticalSlide.SetActive(false);
                m_horizontalSlide.GetComponent<RectTransform>().anchoredPosition = UIRealPoint;
                break;
            case FingerType.VerticalSlide:
                m_Finger.SetActive(false);
                m_horizontalSlide.SetActive(false);
                m_verticalSlide.SetActive(true);
                m_verticalSlide.GetComponent<RectTransform>().anchoredPosition = UIRealPoint;
                break;
            case FingerType.None:
                m_horizontalSlide.SetActive(false);
                m_Finger.SetActive(false);
                m_verticalSlide.SetActive(false);
                break;
        }
    }
}
