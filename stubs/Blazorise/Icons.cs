// Stands in for the Blazorise library: icons drawn with Font Awesome's "fa-solid fa-xxx" classes.
using Microsoft.AspNetCore.Components;

namespace Blazorise
{
    /// <summary>Icons named by the GUI. Dashboard is used by number, (IconName)80, and keeps it.</summary>
    public enum IconName { ArrowLeft = 1, ArrowRight, File, InfoCircle, PlayCircle, Plus, Dashboard = 80 }

    public enum IconSize { ExtraSmall, Small, Large, x2, x3, x4, x5, x6, x7, x8, x9, x10 }

    /// <summary>An icon; Name is an <see cref="IconName"/> or a Font Awesome class string.</summary>
    public class Icon : BaseComponent
    {
        [Parameter] public object Name { get; set; }
        [Parameter] public IconSize? IconSize { get; set; }
        protected override string Tag => "i";
        protected override string OwnClass => Css.Join(ClassOf(Name), IconSize switch
        {
            null => null,
            Blazorise.IconSize.ExtraSmall => "fa-xs",
            Blazorise.IconSize.Small => "fa-sm",
            Blazorise.IconSize.Large => "fa-lg",
            { } s => $"fa-{s.ToString()[1..]}x",
        });

        internal static string ClassOf(object name) => name switch
        {
            IconName n => "fa-solid fa-" + n switch
            {
                IconName.ArrowLeft => "arrow-left",
                IconName.ArrowRight => "arrow-right",
                IconName.File => "file",
                IconName.InfoCircle => "circle-info",
                IconName.PlayCircle => "circle-play",
                IconName.Plus => "plus",
                IconName.Dashboard => "gauge",
                _ => "question",
            },
            string s => s,
            _ => null,
        };
    }
}

namespace Blazorise.Icons.FontAwesome
{
    public static class FontAwesomeIcons
    {
        public const string Database = "fa-solid fa-database";
        public const string Desktop = "fa-solid fa-desktop";
        public const string Dumbbell = "fa-solid fa-dumbbell";
        public const string RecordVinyl = "fa-solid fa-record-vinyl";
        public const string Rocket = "fa-solid fa-rocket";
        public const string Trash = "fa-solid fa-trash";
    }
}
