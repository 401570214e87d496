/*
 * Shows QR codes for a node's pdf and gpx links and lets the user mail those links to the
 * configured office address through a short window flow. SetData picks the node, or hides the
 * module when it has neither link. The buttons wired in Start switch between the QR-code,
 * confirmation and result windows through DisplayWindows. Confirming runs a coroutine that builds
 * the mail body, hands it to SendMail.Send with SendMailResult as callback, and reports the node's
 * Url to a registered StatisticModule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class DownloadModule : MonoBehaviour, IModule {

    /// <summary>
    /// Written only by SendMailResult: true after a reported success, false after a failure.
    /// </summary>
    public bool mailSent;
    public RectTransform QRCodeAndButton_Window;
    public RectTransform validateSend_Window;
    public RectTransform final_Window;
    public RectTransform Success;
    public RectTransform Fail;
    public RectTransform Loader;
    public RectTransform UITouchMask;
    public Image        PDF;
    public Image        GPX;
    public Image        Android;
    public Image        iOS;



    public Text ValidateText;
    public Text SendingText;

    public Button mailButton;
    public Button backButton;

    public Button firstValidation;
    public Button validateButton;
    public Button cancelButton;
    public Button finishButton;

    private DataNode mCurrentNode;

    void Start() {

        this.mailButton.onClick.AddListener(() => {
            OnMailButtonClik();
        });
        this.backButton.onClick.AddListener(() => {
            OnBackButtonClik();
        });
        this.firstValidation.onClick.AddListener(() => {
            OnFirstValidationButtonClik();
        });
        this.validateButton.onClick.AddListener(() => {
            OnValidateButtonClik();
        });
        this.cancelButton.onClick.AddListener(() => {
            OnCancelButtonClik();
        });
        this.finishButton.onClick.AddListener(() => {
            OnFinishButtonClik();
        });

        // Sending is offered only when the office address is non-empty and contains '@'; otherwise
        // FirstValidation stays hidden and the flow cannot reach the confirmation window.
        bool lEnabled = !String.IsNullOrEmpty(ConfigurationManager.GetOfficeMail())
            && ConfigurationManager.GetOfficeMail().Contains("@");

        this.firstValidation.gameObject.SetActive(lEnabled);

    }

    public IEnumerator Setup(List<DataNode> pNode = null) {
        UpdateLanguage();
        yield return null;
    }

    public void Activate() {
		this.gameObject.SetActive(true);
    }

    public void Deactivate() {
		this.gameObject.SetActive(false);
    }

    public bool SetMode(int pMode) {
        // Mode 0 enables the mail button and mode 1 disables it; any other value leaves it as it
        // is, and true is returned in every case.
        switch (pMode) {
            case 0:
                this.mailButton.interactable = true;
                break;
            case 1:
                this.mailButton.interactable = false;
                break;
        }
        return true;
    }

    public void UpdateModule() {
    }

    public void UnsetData(DataNode pNode) {
        // Only the node currently shown closes the module; unsetting any other node does nothing.
        if (this.mCurrentNode == pNode) {
            this.Deactivate();
        }
    }

    public void SetData(DataNode pNode) {
        // A link counts only if its key exists with a non-empty value. For example, an empty gpx
        // with a pdf set shows only the pdf block. Neither set deactivates the module and keeps
        // the previous mCurrentNode.
        bool lPresentGPX = pNode.ContentNode["gpx"] != null && !String.IsNullOrEmpty(pNode.ContentNode["gpx"].Value);
        bool lPresentPDF = pNode.ContentNode["pdf"] != null && !String.IsNullOrEmpty(pNode.ContentNode["pdf"].Value);
        bool lPresent = lPresentGPX || lPresentPDF;
        if (lPresent) {
            this.mCurrentNode = pNode;
            // Each image's parent is toggled so a missing link hides its whole block.
            GPX.transform.parent.gameObject.SetActive(lPresentGPX);
            PDF.transform.parent.gameObject.SetActive(lPresentPDF);
            if (lPresentPDF) {
                // Only present links reach the QR generator, so it never gets an empty string.
                PDF.sprite = Utils.StringToQRCode(pNode.ContentNode["pdf"].Value, Color.white, new Color(0.1f, 0.1f, 0.1f), 512);
            }
            if (lPresentGPX) {
                GPX.sprite = Utils.StringToQRCode(pNode.ContentNode["gpx"].Value, Color.white, new Color(0.1f, 0.1f, 0.1f), 512);
            }
            this.Activate();
        } else {
            this.Deactivate();
        }
    }

    private void OnMailButtonClik() {
        DisplayWindows(true, false, false);
    }

    private void OnBackButtonClik() {
        DisplayWindows(false, false, false);
    }

    private void OnFirstValidationButtonClik() {
        DisplayWindows(false, true, false);
    }

    private void OnValidateButtonClik() {
        // The confirmation window stays up with the loader shown; SendMailResult later swaps it
        // for the result window.
        DisplayWindows(false, true, false, true);
        this.SendByMail();
    }

    private void OnCancelButtonClik() {
        DisplayWindows(true, false, false);
        // Also stops any coroutine on this object, including an unfinished SendByMail_Coroutine.
        StopAllCoroutines();
    }

    private void OnFinishButtonClik() {
        DisplayWindows(true, false, false);
        
    }

    /// <summary>
    /// Exactly one of Success and Fail is active at any time, picked by pSuccess. The touch mask is
    /// up whenever any of the three windows is open. For example, the back button's (false, false,
    /// false) hides every window and the mask.
    /// </summary>
    private void DisplayWindows(bool pFirst, bool pValidate, bool pFinal, bool pLoader = false, bool pSuccess = true) {
        this.QRCodeAndButton_Window.gameObject.SetActive(pFirst);
        this.validateSend_Window.gameObject.SetActive(pValidate);
        this.final_Window.gameObject.SetActive(pFinal);
        this.Loader.gameObject.SetActive(pLoader);
        this.Success.gameObject.SetActive(pSuccess);
        this.Fail.gameObject.SetActive(!pSuccess);

        this.UITouchMask.gameObject.SetActive(pFirst || pValidate || pFinal);

        // While loading, the validate and cancel buttons and the text are replaced by the sending
        // text: the mail cannot be sent twice, and a mail passed to SendMail.Send cannot be recalled.
        this.validateButton.gameObject.SetActive(!pLoader);
        this.cancelButton.gameObject.SetActive(!pLoader);
        this.ValidateText.gameObject.SetActive(!pLoader);
        this.SendingText.gameObject.SetActive(pLoader);
    }

    public void SendByMail() {
        if (this.mCurrentNode != null) {
            StartCoroutine(SendByMail_Coroutine(this.mCurrentNode.Url));
        } else {
            // With no node chosen, the result window opens straight in its failure state.
            DisplayWindows(false, false, true, false, false);
        }
    }

    /// <summary>
    /// Both outcomes open the result window with the loader hidden; error true selects Fail.
    /// </summary>
    private void SendMailResult(bool error) {
        if (!error) {
            DisplayWindows(false, false, true, false, true);
            this.mailSent = true;
        } else {
            DisplayWindows(false, false, true, false, false);
            this.mailSent = false;
        }
    }

    IEnumerator SendByMail_Coroutine(string url) {

        // Unlike SetData, only key existence is checked, so an empty value still adds text. For
        // example, pdf "A" and gpx "B" give "A\nB", and gpx alone gives "\nB".
        bool lPresentGPX = mCurrentNode.ContentNode["gpx"] != null;
        bool lPresentPDF = mCurrentNode.ContentNode["pdf"] != null;
        string lContent = "";
        if (lPresentGPX || lPresentPDF) {
            GPX.transform.parent.gameObject.SetActive(lPresentGPX);
            PDF.transform.parent.gameObject.SetActive(lPresentPDF);
            if (lPresentPDF) {
                lContent += mCurrentNode.ContentNode["pdf"].Value;
            }
            if (lPresentGPX) {
                lContent += "\n" + mCurrentNode.ContentNode["gpx"].Value;
            }
        }

        SendMail.Send(ConfigurationManager.GetOfficeMail(), mCurrentNode.Name, lContent, SendMailResult);
        
        // Statistics go out right after the hand-off, whatever the mail's result.
        StatisticModule lStats;
        if (BaseApplication.GetModule<StatisticModule>(out lStats)) {
            lStats.SendInfo(mCurrentNode.Url);
        }
        yield return null;
    }

    public void UpdateLanguage() {
        // Labels are looked up by child path, so renaming or moving any of these objects makes
        // Find return null and the GetComponent call throw.
        transform.Find("ValidateSend_Window/Title (1)/Text").GetComponent<Text>().text  = LanguageManager.GetValue("Mail_Title");
        transform.Find("ValidateSend_Window/ValidateButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Valid");
        transform.Find("ValidateSend_Window/CancelButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Cancel");
        transform.Find("ValidateSend_Window/ValidateText").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Message1");
        transform.Find("ValidateSend_Window/SendingText").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Message2");
        
        transform.Find("Final_Window/Title (2)/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Title");
        transform.Find("Final_Window/Success/Text").GetComponent<Text>().text =  LanguageManager.GetValue("Mail_Success");
        transform.Find("Final_Window/Fail/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Fail");

        transform.Find("MailButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Download");
        transform.Find("QRCodeAndButton_Window/Title/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Download");
        transform.Find("QRCodeAndButton_Window/FirstValidation/Text").GetComponent<Text>().text= LanguageManager.GetValue("Mail_Send");
        transform.Find("QRCodeAndButton_Window/BackButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Mail_Back");
    }

}
