/*
 * Collects e-mail recipients as tags. Typed text is split, and each valid address not already in
 * the list is kept, either when Enter, comma or semicolon is released or when GetEmails is called.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Bridatec.Pages.Components;

public partial class EmailTag
{
    private readonly List<string> _emails = new();
    private string _text;

    private void OnKeyUp(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" || e.Key == "," || e.Key == ";")
            AddTyped();
    }

    private void AddTyped()
    {
        // Splitting on comma, semicolon and space lets one paste hold several addresses. Entries
        // that fail MailAddress.TryCreate are dropped, and the field is cleared anyway.
        foreach (var email in (_text ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (System.Net.Mail.MailAddress.TryCreate(email, out _) && !_emails.Contains(email))
                _emails.Add(email);
        }
        _text = string.Empty;
    }

    /// <summary>The recipients, with what is still typed in the field.</summary>
    public Task<List<string>> GetEmails()
    {
        AddTyped();
        // ToList hands out a copy, so callers cannot change the component's own list.
        return Task.FromResult(_emails.ToList());
    }
}
