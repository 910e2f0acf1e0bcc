/*
 * Cycles localized tips along the bottom of the main menu, typing a random one out every few
 * seconds, and slides the bar in and out. InitTips downloads a tip file once, stores each line in
 * PlayerPrefs under "tips1", "tips2" and so on, and sets _maxSentencesCount. Update then counts
 * _currentTimer down and calls ChangeSentence, which picks a key, restarts the timer and passes
 * the text to ShowMessage for the typing tween. When the download fails, tips stored by an earlier
 * run are reused; with no tips at all the bar stays empty.
 */
using System.Collections;
using System.IO;
using DG.Tweening;
using RentaRa.Scriptables;
using Zalnorel.Tools;
using TMPro;
using UnityEngine;

namespace RentaRa.UI.MainMenu
{
    public class BottomTipsMessageBar : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private RectTransform rectTransform;
        [SerializeField]
        private UISettings uISettings;

        [Space]
        [SerializeField]
        private TMP_Text messageText;
        
        [Range(0.005f, 0.025f)]
        [SerializeField]
        private float textCharacterAnimeTime = 0.0175f;
        [SerializeField]
        private float timerWaitTime = 10;
        
        
        
        private string _url = "";
        /// <summary>
        /// Number of usable tip keys, tips1 through this value. Zero switches off both Update and
        /// ChangeSentence.
        /// </summary>
        private int _maxSentencesCount;
        private string _selectedRandomSentence = "";
        /// <summary>
        /// Seconds until the next tip. It starts at zero, so the first Update after the tips are
        /// counted switches to a tip at once.
        /// </summary>
        private float _currentTimer;


        private void Start()
        {
            // Cleared so nothing shows while the tip file downloads.
            messageText.text = "";
            
            StartCoroutine(InitTips());
        }

        private void Update()
        {
            if (_maxSentencesCount == 0)
                return;

            _currentTimer -= Time.deltaTime;
            if (_currentTimer <= 0)
                ChangeSentence();
        }
        
        
        public void Show()
        {
            canvasGroup.alpha = 0;
            // Places the bar one width to the right with alpha 0. Only Y is tweened, to 24, while
            // the fade-in runs over AnimeTime, and interactable is set only after the fade
            // completes.
            rectTransform.anchoredPosition = new Vector2(rectTransform.sizeDelta.x
                , rectTransform.anchoredPosition.y);
            
            gameObject.SetActive(true);
            
            canvasGroup.DOFade(1, uISettings.AnimeTime).OnComplete(() => { canvasGroup.interactable = true; });
            rectTransform.DOAnchorPosY(24, uISettings.AnimeTime);
        }
        
        public void Hide()
        {
            // Killing the fade first stops a running Show fade, so its OnComplete cannot turn
            // interactable back on after the bar is hidden.
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            rectTransform.DOAnchorPosY(-24, uISettings.AnimeTime);
            canvasGroup.DOFade(0, uISettings.AnimeTime);
        }


        private IEnumerator InitTips()
        {
            // The base is the configured URL or a built-in one, followed by the tip path, "_pc_",
            // the saved language (default "en") and ".txt".
            _url = (Managers.AppSettingsLoader.GetAppSetting("ConfigService.Url") ?? "http://www.config.example/activationOneshot") + "/00_configs/tips/tips_3.0.5";

            _url = _url + "_pc" + "_" + PlayerPrefs.GetString(StaticStrings.languageSaveId, "en") + ".txt";

            using (WWW www = new WWW(_url))
            {
                yield return www;
                if (www.error != null)
                {
                    Debug.Log("InitTips : " + www.error + "\n" + www.url);
                    DbgTools.Log("InitTips", www.error + "\n" + www.url);

                    while (PlayerPrefs.HasKey("tips" + (++_maxSentencesCount).ToString())) ;
                    _maxSentencesCount--;
                    // If tips1 is absent, the loop stops at 1 and the decrement already gives 0;
                    // this check also pins the count to zero in that case.
                    if (!PlayerPrefs.HasKey("tips1"))
                    {
                        _maxSentencesCount = 0;
                    }
                }
                else
                {
                    StringReader sr = new StringReader(www.text);
                    if (sr != null)
                    {
                        string line = "";
                        do
                        {
                            line = sr.ReadLine();
                            if (line != null)
                            {
                                // Each line gets the next key, so the count ends equal to the line
                                // count. Keys beyond it, left from a longer earlier file, stay
                                // stored but are never picked.
                                if (PlayerPrefs.HasKey("tips" + (++_maxSentencesCount).ToString()))
                                {
                                    if (PlayerPrefs.GetString("tips" + _maxSentencesCount) != line)
                                    {
                                        PlayerPrefs.SetString("tips" + _maxSentencesCount, line);
                                    }
                                }
                                else
                                {
                                    PlayerPrefs.SetString("tips" + _maxSentencesCount, line);
                                }
                            }
                        } while (line != null);
                    }

                    // Only the success path calls this directly. On failure, Update starts the
                    // cycle through the zero timer.
                    ChangeSentence();
                }
            }
        }


        private void ChangeSentence()
        {
            if (_maxSentencesCount == 0)
                return;

            _currentTimer = timerWaitTime;
            string tmp_sentence = _selectedRandomSentence;
            // Random.Range with ints excludes the upper bound, so the pick lies in 1 to N.
            _selectedRandomSentence = PlayerPrefs.GetString("tips" + Random.Range(1, _maxSentencesCount + 1));
            ShowMessage(_selectedRandomSentence);
            // A repeat of the previous text forces another pick only when there are more than two
            // tips; with one or two, a repeat is allowed. ShowMessage has already started the
            // repeated text, and the new pick replaces it.
            if (tmp_sentence == _selectedRandomSentence && _maxSentencesCount > 2)
            {
                ChangeSentence();
            }
        }

        private void ShowMessage(string message)
        {
            messageText.text = "";

            // The duration scales with length: 40 characters at 0.0175 s each gives 0.7 s.
            messageText.DOText(message, message.Length * textCharacterAnimeTime);
        }
    }
}
