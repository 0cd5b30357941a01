/*
 * Page size choices whose values are the line counts themselves.
 */
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.SharedComponents;

enum ELineNumberperPage
{
    LINES_10 = 10,
    LINES_20 = 20,
    LINES_50 = 50,
    LINES_100 = 100
}
