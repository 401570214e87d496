/*
 * Shows a service's contact details, spoken languages and accepted payments in a two-column
 * prefab, with contact in column 1 and languages and payments in column 2. ContactInfos carries
 * the four contact strings. CreateBloc instantiates the prefab. SetInfos caches its children,
 * writes the localised headings, fills each section, then hides or moves blocks so that empty
 * sections leave no gap. SetColor uses references cached by SetInfos, so it must come after it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// A read-only contact record. Any field may be null or empty, and SetContactElement hides that
/// field's line.
/// </summary>
public struct ContactInfos
{
    public readonly string Address;
    public readonly string Mail;
    public readonly string Web;
    public readonly string Phone;

    public ContactInfos(string pAddress, string pMail, string pWeb, string pPhone)
    {
        Address = pAddress;
        Mail = pMail;
        Web = pWeb;
        Phone = pPhone;
    }

    /// <summary>
    /// Returns true only when all four fields are null or empty, so a default-constructed struct
    /// counts as empty.
    /// </summary>
    public bool IsEmpty()
    {
        return string.IsNullOrEmpty(Address) &&
             string.IsNullOrEmpty(Mail) &&
             string.IsNullOrEmpty(Web) &&
             string.IsNullOrEmpty(Phone);
    }
}

public class InfosServiceBloc : MonoBehaviour
{
    private const string cInfosServiceBlocPrefab = "InfosServiceBloc";

    private RectTransform mColonne1;
    private RectTransform mColonne2;

    private RectTransform mContactBloc;
    private RectTransform mLanguagesBloc;
    private RectTransform mPaymentBloc;

    private Text mAddressTxt;
    private Text mMailTxt;
    private Text mWebTxt;
    private Text mPhoneTxt;

    private RectTransform mLanguagesEntries;
    private RectTransform mPaymentsEntries;

    public static InfosServiceBloc CreateBloc()
    {
        return Utils.CreateObjectWithComponent<InfosServiceBloc>(cInfosServiceBlocPrefab);
    }

    private void FindAndLinkObjects()
    {
        mColonne1 = transform.Find("Colonne1").GetComponent<RectTransform>();
        mColonne2 = transform.Find("Colonne2").GetComponent<RectTransform>();

        mContactBloc = transform.Find("Colonne1/ContactBloc").GetComponent<RectTransform>();
        mLanguagesBloc = transform.Find("Colonne2/LanguesBloc").GetComponent<RectTransform>();
        mPaymentBloc = transform.Find("Colonne2/PaymentsBloc").GetComponent<RectTransform>();

        mLanguagesEntries = mLanguagesBloc.Find("LanguesEntries").GetComponent<RectTransform>();
        mPaymentsEntries = mPaymentBloc.Find("PaymentsEntries").GetComponent<RectTransform>();

        mAddressTxt = mContactBloc.Find("AddressLine/Text").GetComponent<Text>();
        mMailTxt = mContactBloc.Find("MailLine/Text").GetComponent<Text>();
        mWebTxt = mContactBloc.Find("WebLine/Text").GetComponent<Text>();
        mPhoneTxt = mContactBloc.Find("PhoneLine/Text").GetComponent<Text>();
    }

    /// <summary>
    /// Both lists must be non-null, since their Count is read and they are iterated.
    /// </summary>
    public void SetInfos(ContactInfos pInfos, List<string> pLanguages, List<string> pPayments)
    {
        FindAndLinkObjects();
        UpdateLanguage();

        SetContact(pInfos);
        SetLanguages(pLanguages);
        SetPayment(pPayments);

        bool hasContact = !pInfos.IsEmpty();
        bool hasLanguages = pLanguages.Count > 0;
        bool hasPayments = pPayments.Count > 0;
        
        // When contact is empty but both lists have entries, languages move into column 1 and
        // payments stay alone in column 2.
        if (!hasContact && hasLanguages && hasPayments)
        {
            mLanguagesBloc.SetParent(mColonne1);
            mContactBloc.gameObject.SetActive(false);
        }
        else if (!hasContact)
        {
            // In every other case, empty contact hides the whole first column.
            mColonne1.gameObject.SetActive(false);
        }
        if (!hasLanguages)
        {
            mLanguagesBloc.gameObject.SetActive(false);
        }
        if (!hasPayments)
        {
            mPaymentBloc.gameObject.SetActive(false);
        }
        // When neither list has entries, column 2 is hidden as well.
        if (!hasLanguages && !hasPayments)
        {
            mColonne2.gameObject.SetActive(false);
        }
    }

    private void SetContact(ContactInfos pInfos)
    {
        SetContactElement(mAddressTxt, pInfos.Address);
        SetContactElement(mMailTxt, pInfos.Mail);
        SetContactElement(mWebTxt, pInfos.Web);
        SetContactElement(mPhoneTxt, pInfos.Phone);
    }

    private void SetContactElement(Text pText, string pValue)
    {
        // The parent of each Text is its line object, for example MailLine. An empty value hides
        // that whole line.
        pText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(pValue));
        pText.text = pValue;
    }

    private void SetLanguages(List<string> pLanguages)
    {
        // Earlier language icons are removed first. Destroy takes effect at the end of the frame,
        // so the old icons still exist as children until then.
        foreach (Transform t in mLanguagesEntries)
            Destroy(t.gameObject);

        foreach (string language in pLanguages)
        {
            // The name is turned into a file key by replacing ç and é and lowercasing. For
            // example, "Français" becomes "francais", which gives langue_francais.png.
            string filteredLanguage = language.Replace('ç', 'c').Replace('é', 'e').ToLower();
            Sprite sprite = TexturesUtils.SpriteFromFile(MediaManager.GetInstance().GetFile("langue_" + filteredLanguage + ".png"));

            GameObject image = new GameObject(filteredLanguage);
            image.AddComponent<Image>().sprite = sprite;
            image.transform.SetParent(mLanguagesEntries);
        }
    }

    private void SetPayment(List<string> pPayments)
    {
        // Unlike languages, payment lines are appended without clearing earlier ones. Each line is
        // a bulleted 14pt Roboto-Light text loaded from Resources.
        foreach (string payment in pPayments)
        {
            GameObject line = new GameObject("payment");
            line.transform.SetParent(mPaymentsEntries);
            Text paymentText = line.AddComponent<Text>();
            paymentText.text = "● " + payment;
            paymentText.fontSize = 14;
            paymentText.font = Resources.Load<Font>("Fonts/Roboto-Light");
        }
    }

    public void SetColor(Color pColor)
    {
        mContactBloc.GetComponent<Image>().color = pColor;
        mLanguagesBloc.GetComponent<Image>().color = pColor;
        mPaymentBloc.GetComponent<Image>().color = pColor;
    }

    private void UpdateLanguage()
    {
        // These headings are not upper-cased, unlike those in InfosRandoBloc.
        transform.Find("Colonne1/ContactBloc/ContactTitle/Text").GetComponent<Text>().text = LanguageManager.GetValue("FicheService_Contact");
        transform.Find("Colonne2/LanguesBloc/LanguesTitle/Text").GetComponent<Text>().text = LanguageManager.GetValue("FicheService_Language");
        transform.Find("Colonne2/PaymentsBloc/PaymentsTitle/Text").GetComponent<Text>().text = LanguageManager.GetValue("FicheService_Payment");
    }
}
