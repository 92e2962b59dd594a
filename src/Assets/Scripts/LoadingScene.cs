/*
 * Waits 0.3 seconds after the object starts, then loads the scene named "first" synchronously. The
 * coroutine is started and stopped by the same string name, so OnDestroy can cancel a load that
 * has not happened yet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using DG.Tweening;

public class Loading : MonoBehaviour {

    private AsyncOperation m_async;
    private bool m_bLoadingFinished = false;

	void Start () {
        StartCoroutine("LoadScene");
	}

    IEnumerator LoadScene()
    {
        yield return new WaitForSeconds(0.3f);
        SceneManager.LoadScene("first");
    }
    
    void OnDestroy()
    {
        StopCoroutine("LoadScene");
    }

    void LoadingComplete()
    {
        StartCoroutine(OutLoadScene());
    }

    IEnumerator OutLoadScene()
    {
        yield return new WaitForSeconds(0.5f);
        m_async = null;

    }
	void Update ()
    {
        if(m_async!=null)
        {
            // Progress from AsyncOperation stops at 0.9 until activation, so 0.9 counts as
            // finished; the flag makes LoadingComplete run only once.
            if(m_async.progress >= 0.9f && !m_bLoadingFinished)
            {
                m_bLoadingFinished = true;
                LoadingComplete();
            }
        } 
	}
}
