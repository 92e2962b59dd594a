/*
 * Shows a "+amount" label with a coin or diamond icon that drifts upward for about one second and
 * then destroys its own game object. DataInit sets the text, position, icon and UI draw order, and
 * Update then animates as m_time runs down from 1 to 0.
 */
using UnityEngine;
using DaldeTro;

public class FlyingText : MonoBehaviour {
	public TextMesh m_text;
	public SpriteRenderer m_sprite;

	float m_time = 1;

	float speed = 0.4f;

	public void DataInit(string money, Vector3 pos, MoneyType type)
	{
		m_text.text = "+" + money;
		transform.position = pos;
		// Only Coin and Diamond set an icon; any other type leaves the sprite as it already was.
		switch (type) {
		case MoneyType.Coin:
			m_sprite.sprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "Gold");
			break;
		case MoneyType.Diamond:
			m_sprite.sprite = CommonMethod.GetSprite(CommonMethod.AtlasType.UI, "Diamond");
			break;
		}

		m_text.GetComponent<Renderer> ().sortingOrder = 50;
		m_text.GetComponent<Renderer> ().sortingLayerName = "UI";

		m_sprite.GetComponent<Renderer> ().sortingOrder = 50;
		m_sprite.GetComponent<Renderer> ().sortingLayerName = "UI";

	}

	// Update is called once per frame
	void Update () {
		if (m_time > 0) {
			// Alpha is m_time/2 + 0.5, so it fades from 1 to 0.5; the Lerp makes the scale grow
			// from 0.5 at m_time 1 to 0.75 at m_time 0.
			m_text.color = new Color(1f, 1f, 1f, (m_time/2f) + 0.5f);
			m_sprite.color = new Color(1f, 1f, 1f, (m_time/2f) + 0.5f);
			float scale = Mathf.Lerp (0.75f, 0.5f, m_time);
			transform.localScale = new Vector3 (scale, scale, scale);

			transform.position += new Vector3(0, speed * Time.deltaTime, 0);
			m_time -= Time.deltaTime;
		} else {
			Destroy(gameObject);
		}
	}
}
