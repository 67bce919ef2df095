/*
 * Shows system mail, which is loaded from config on each refresh as one dictionary of string
 * fields per letter id. GetMail filters the letters by running each one's Lua script, and
 * GetUnreadMail keeps only those with no read key in player prefs. RequestMailbox lists the
 * visible letters with an unread tag. Choosing an entry opens a letter view whose "Mark As Read"
 * button stores the read key and closes the topmost menu of the "mail" stack.
 */
using System.Collections.Generic;
using System.Text;
using MoonSharp.Interpreter;
using UnityEngine;

public class ArborMailManager : MonoBehaviour
{
    private static ArborMailManager instance;

    /// <summary>
    /// One builder is shared by every call and cleared before each use to form Lua chunk names.
    /// </summary>
    private static StringBuilder sb = new StringBuilder("", 50);
    private static Dictionary<string, Dictionary<string, string>> all_system_mail = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// These two dictionaries are reused and refilled on each query, so a dictionary returned
    /// earlier changes at the next GetMail or GetUnreadMail call.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> viewable_system_mail = new Dictionary<string, Dictionary<string, string>>();
    private static Dictionary<string, Dictionary<string, string>> unread_mail = new Dictionary<string, Dictionary<string, string>>();
    private static Dictionary<string, string> letter_id_to_mail_key = new Dictionary<string, string>();

    public static void RequestDisplayLetter(string mail_id)
    {
        // The id is looked up in the filtered set, so it must be currently visible. Each letter
        // also needs "subject header", "text_content" and "icon_url" fields, or the indexer throws
        // KeyNotFoundException.
        Dictionary<string, Dictionary<string, string>> mail = GetMail();
        string subject = mail[mail_id]["subject header"];
        string text_content = mail[mail_id]["text_content"];

        ArborMenuConfig menu_config = new ArborMenuConfig
        {
            name = "Letter : " + subject,
            stack_name = "mail",
            width = ArborUIManager.GetCanvasSizeDelta().x * 0.6f,
            height = ArborUIManager.GetCanvasSizeDelta().y * 0.6f,
            stackable = true
        };

        MailViewConfig view_config = new MailViewConfig
        {
            text_content = text_content,
            icon = ArborConfig.GetSprite(mail[mail_id]["icon_url"], "system_mail")
        };
        ArborMenuGameObjectWrapperViewInfo letter_view = new ArborMenuGameObjectWrapperViewInfo(MailView.Create(view_config).GetComponent<RectTransform>());

        ArborMenuSimpleStringViewInfo mark_read_view = new ArborMenuSimpleStringViewInfo("Mark As Read", () =>
        {
            string mail_key = GetMailKey(mail_id);
            // Only the existence of the key marks a letter as read; GetUnreadMail never checks the
            // stored value.
            if (!ArborPlayerPrefs.HasKey(mail_key))
                ArborPlayerPrefs.SetBool(mail_key, true);
            ArborUIManager.CloseMenuStackTopmost("mail");
        });
        mark_read_view.desired_dims = new Vector2(0f, 70f);

        ArborVerticalListViewInfo list_view = new ArborVerticalListViewInfo(new List<ArborMenuViewInfo> { letter_view, mark_read_view }, false);
        menu_config.content_view = list_view;
        ArborUIManager.RequestMenu(menu_config);
    }

    private static string GetMailKey(string letter_id)
    {
        // Caches the built key string per id, for example "7" becomes "__mail__7".
        if (!letter_id_to_mail_key.ContainsKey(letter_id))
            letter_id_to_mail_key[letter_id] = "__mail__" + letter_id;
        return letter_id_to_mail_key[letter_id];
    }

    public static Dictionary<string, Dictionary<string, string>> GetMail()
    {
        viewable_system_mail.Clear();
        foreach (string mail_id in all_system_mail.Keys)
        {
            string should_appear_script = all_system_mail[mail_id]["should_appear_lua"];
            sb.Clear();
            sb.Insert(0, "should_appear_lua_");
            sb.Append(mail_id);
            // The chunk name for id "7" is "should_appear_lua_7". A letter appears only when the
            // script returns a value whose Boolean is true, so a null result hides it.
            DynValue result = ArborLuaManager.ExecuteLuaScript(should_appear_script, sb.ToString(), null);
            if (result != null && result.Boolean)
                viewable_system_mail[mail_id] = all_system_mail[mail_id];
        }
        return viewable_system_mail;
    }

    public static Dictionary<string, Dictionary<string, string>> GetUnreadMail()
    {
        viewable_system_mail = GetMail();
        unread_mail.Clear();
        foreach (string mail_id in viewable_system_mail.Keys)
        {
            if (!ArborPlayerPrefs.HasKey(GetMailKey(mail_id)))
                unread_mail[mail_id] = viewable_system_mail[mail_id];
        }
        return unread_mail;
    }

    public static int GetNumUnreadMail()
    {
        return GetUnreadMail().Count;
    }

    private void Start()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        ArborGameObject.DontDestroyOnLoad(gameObject);
        // The mail set stays empty until the first config refresh invokes this callback.
        ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefresh);
    }

    private void _OnConfigRefresh()
    {
        // Replaces the whole set at once, so letters removed from config disappear on the next
        // query.
        all_system_mail = ArborConfig.ParseLargeDatabaseSTR("system_mail", 50, 500);
    }

    public static void RequestMailbox()
    {
        ArborMenuConfig menu_config = new ArborMenuConfig();
        menu_config.name = "Mailbox";
        menu_config.stack_name = "mail";
        menu_config.stackable = true;

        List<ArborMenuViewInfo> entries = new List<ArborMenuViewInfo>();
        Dictionary<string, Dictionary<string, string>> mail = GetMail();
        // GetUnreadMail runs GetMail again and refills the same dictionary that mail refers to, so
        // every letter's script runs twice each time the mailbox opens.
        Dictionary<string, Dictionary<string, string>> unread = GetUnreadMail();

        List<string> mail_ids = new List<string>(mail.Keys);
        // Entries are listed in the reverse of the dictionary's key enumeration order.
        mail_ids.Reverse();

        foreach (string mail_id in mail_ids)
        {
            string label = mail[mail_id]["subject header"];
            if (unread.ContainsKey(mail_id))
                label = "<size=20>(unread) </size>" + label;

            // Since C# 5 each foreach iteration has its own mail_id, so each entry's lambda opens
            // its own letter.
            ArborMenuSimpleStringViewInfo entry = new ArborMenuSimpleStringViewInfo(label, () => OpenLetter(mail_id));
            entry.desired_dims = new Vector2(0f, 70f);
            entries.Add(entry);
        }

        menu_config.content_view = new ArborVerticalListViewInfo(entries, false);
        ArborUIManager.RequestMenu(menu_config);
    }

    internal static void OpenLetter(string mail_id)
    {
        RequestDisplayLetter(mail_id);
    }
}
