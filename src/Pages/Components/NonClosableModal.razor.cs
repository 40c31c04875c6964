/*
 * Overrides Closable to false, so this dialog shows no close button.
 */
using Microsoft.AspNetCore.Components;

namespace Bridatec.Pages.Components;

public partial class NonClosableModal
{
    protected override bool Closable => false;
}
