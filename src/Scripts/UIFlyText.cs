/*
 * Shows a rising UI label with a currency icon. DataInit sets text, position and icon, and Play
 * starts it. Update then lifts it 50 units per second, with alpha equal to the time left, and
 * destroys it once that time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using DaldeTro;

/// <summary>
/// UI上的飘字：向上飘并淡出，1秒后销毁
/// </summary>
public class UIFlyText : MonoBehaviour
{
    private Text m_text;
    private Image m_icon;
    private float m_fTime = 1f;
    private bool m_bPlaying = false;
    private float m_fSpeed = 50f;

    public void DataInit(string value, bool isNumber, Vector3 pos, MoneyType type)
    {
        m_text = transform.Find("Text").GetComponent<Text>();
        m_icon = transform.Find("Icon").GetComponent<Image>();
        m_text.text = isNumber ? "+" + value : value;
        transform.position = pos;
        // Coin uses the sprite named Gold; other types use their own name.
        m_icon.sprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, type == MoneyType.Coin ? "Gold" : type.ToString());
    }

    public void Play()
    {
        m_fTime = 1f;
        m_bPlaying = true;
    }

    void Update()
    {
        if (!m_bPlaying)
        {
            return;
        }
        if (m_fTime > 0)
        {
            // Example: after 0.25 s alpha is 0.75 and the label has risen 12.5 units; the color is
            // forced to white.
            m_text.color = new Color(1f, 1f, 1f, m_fTime);
            m_icon.color = new Color(1f, 1f, 1f, m_fTime);
            transform.position += new Vector3(0, m_fSpeed * Time.deltaTime, 0);
            m_fTime -= Time.deltaTime;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
