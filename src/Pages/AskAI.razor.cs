/*
 * Takes an optional Guid Id parameter, as in the /askAI/{id} links that the report list builds.
 */
using Microsoft.AspNetCore.Components;

namespace Bridatec.Pages;

public partial class AskAI
{
    [Parameter] public Guid? Id { get; set; }
}
