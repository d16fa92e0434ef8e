/*
 * Renders the ML area's vertical sidebar: a brand heading and five menu links, each of which
 * reports a screen key to the parent through onScreenChange when clicked. The markup is built
 * directly in BuildRenderTree using nested RenderFragment lambdas, and each lambda fills the
 * ChildContent of the component opened just before it. The sidebar keeps no state of its own. The
 * parent decides which screen each key shows and which one is current, and nothing here marks the
 * active link.
 */
using Blazorise;
using Blazorise.Icons.FontAwesome;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace web_gui_cyretix.Components.ML
{
    /// <summary>
    /// Plain ComponentBase with no fields, so every render builds the same tree and only the
    /// parent's callback changes behavior.
    /// </summary>
    public class MLSidebar:ComponentBase
    {

        /// <summary>
        /// Receives one of the keys "dashboard", "data", "train", "deploy" or "monitor". If the
        /// parent binds nothing, this is a default EventCallback, and InvokeAsync then completes
        /// without any effect.
        /// </summary>
        [Parameter]
        public EventCallback<string> onScreenChange { get; set; }
        /// <summary>
        /// Each frame gets a fixed sequence number that Blazor's diffing uses to match frames
        /// between renders. The numbers must stay unique, constant and increasing in source order,
        /// so a new element should get new numbers rather than a renumbering of existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Bar>(0);
            // Vertical inline mode combined with CollapseMode.Small lets Blazorise shrink the bar
            // instead of hiding it when it collapses.
            __builder.AddAttribute(1, "Mode", BarMode.VerticalInline);
            __builder.AddAttribute(2, "CollapseMode", BarCollapseMode.Small);
            __builder.AddAttribute(3, "Breakpoint", Breakpoint.Desktop);
            __builder.AddAttribute(4, "NavigationBreakpoint", Breakpoint.Tablet);
            __builder.AddAttribute(5, "ThemeContrast", ThemeContrast.Light);
            __builder.AddAttribute(6, "Margin", Margin.Is2.OnY);
            // Holds the bar to 250–300 px wide and one viewport tall, and it scrolls its own
            // overflow so a long menu does not scroll the page.
            __builder.AddAttribute(7, "Style", "height: 100vh; overflow-y: auto; min-width: 250px; max-width: 300px; ");
            // This lambda runs when Bar renders its content and receives its own builder, so the
            // inner frames must use __builder2 and not the outer __builder.
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<BarBrand>(9);
                __builder2.AddAttribute(10, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<BarLink>(11);
                    __builder3.AddAttribute(12, "class", "px-3 py-3");
                    __builder3.AddAttribute(13, "ChildContent", (RenderFragment)((__builder4) => {
                        // Markup content is inserted as raw HTML without escaping, which is why
                        // only fixed literal text belongs here.
                        __builder4.AddMarkupContent(14, "<span class=\"fs-4 fw-bold\">VectraAI</span>");
                    }
                    ));
                    // Every OpenComponent needs a CloseComponent on the same builder in nesting
                    // order. An unbalanced pair leaves the frame tree malformed and rendering
                    // fails.
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                // A whitespace-only text frame between the brand and the menu that mirrors the
                // spacing of the markup.
                __builder2.AddMarkupContent(15, "\n    ");
                __builder2.OpenComponent<BarMenu>(16);
                __builder2.AddAttribute(17, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<BarStart>(18);
                    __builder3.AddAttribute(19, "ChildContent", (RenderFragment)((__builder4) => {
                        // Only the first two items set the Style attribute; the last three leave
                        // it unset.
                        __builder4.OpenComponent<BarItem>(20);
                        __builder4.AddAttribute(21, "Style", "button-olive");
                        __builder4.AddAttribute(22, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<BarLink>(23);
                            // The callback is created with this component as receiver, so Blazor
                            // re-renders the sidebar after the click and the parent re-renders
                            // through its own callback. The task from InvokeAsync is returned, so
                            // the framework awaits the parent's handler.
                            __builder5.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onScreenChange.InvokeAsync("dashboard")));
                            __builder5.AddAttribute(25, "ChildContent", (RenderFragment)((__builder6) => {
                                __builder6.OpenComponent<BarIcon>(26);
                                __builder6.AddAttribute(27, "Style", " color: #76b900");
                                // This icon is chosen by a numeric enum value rather than a named
                                // icon. IconName accepts several icon forms.
                                __builder6.AddAttribute(28, "IconName", (IconName)80);
                                __builder6.CloseComponent();
                                // Label text is added as markup after the icon, so the icon
                                // appears to the left of the words inside the same link.
                                __builder6.AddMarkupContent(29, "\n                    Dashboard\n                ");
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(30, "\n            ");
                        __builder4.OpenComponent<BarItem>(31);
                        __builder4.AddAttribute(32, "Style", "button-olive");
                        __builder4.AddAttribute(33, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<BarLink>(34);
                            // Clicking Data Acquisition sends the key "data", which is shorter
                            // than its label, so the parent must match on "data".
                            __builder5.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onScreenChange.InvokeAsync("data")));
                            __builder5.AddAttribute(36, "ChildContent", (RenderFragment)((__builder6) => {
                                __builder6.OpenComponent<BarIcon>(37);
                                __builder6.AddAttribute(38, "Style", "color: #76b900");
                                // From here on, icons come from named FontAwesomeIcons constants.
                                __builder6.AddAttribute(39, "IconName", FontAwesomeIcons.Database);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(40, "\n                    Data Acquisition\n                ");
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(41, "\n            ");
                        __builder4.OpenComponent<BarItem>(42);
                        __builder4.AddAttribute(43, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<BarLink>(44);
                            // Sends "train". Each link hard-codes its own key, so adding a screen
                            // means adding a new BarItem block with fresh sequence numbers and a
                            // key the parent handles.
                            __builder5.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onScreenChange.InvokeAsync("train")));
                            __builder5.AddAttribute(46, "ChildContent", (RenderFragment)((__builder6) => {
                                __builder6.OpenComponent<BarIcon>(47);
                                __builder6.AddAttribute(48, "Style", "color: #76b900");
                                __builder6.AddAttribute(49, "IconName", FontAwesomeIcons.Dumbbell);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(50, "\n                    Train\n                ");
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(51, "\n            ");
                        __builder4.OpenComponent<BarItem>(52);
                        __builder4.AddAttribute(53, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<BarLink>(54);
                            // Sends "deploy" for the Deploy link, following the same pattern as
                            // the other items.
                            __builder5.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onScreenChange.InvokeAsync("deploy")));
                            __builder5.AddAttribute(56, "ChildContent", (RenderFragment)((__builder6) => {
                                __builder6.OpenComponent<BarIcon>(57);
                                __builder6.AddAttribute(58, "Style", " color: #76b900");
                                __builder6.AddAttribute(59, "IconName", FontAwesomeIcons.Rocket);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(60, "\n                    Deploy\n                ");
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(61, "\n            ");
                        __builder4.OpenComponent<BarItem>(62);
                        __builder4.AddAttribute(63, "ChildContent", (RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<BarLink>(64);
                            // Sends "monitor" while the label reads Monitoring, so the key and the
                            // visible text differ here as well.
                            __builder5.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onScreenChange.InvokeAsync("monitor")));
                            __builder5.AddAttribute(66, "ChildContent", (RenderFragment)((__builder6) => {
                                __builder6.OpenComponent<BarIcon>(67);
                                __builder6.AddAttribute(68, "Style", " color: #76b900");
                                __builder6.AddAttribute(69, "IconName", FontAwesomeIcons.Desktop);
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(70, "\n                    Monitoring\n                ");
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        // Closes the last BarItem. BarStart holds all five items, so any further
                        // item must be added before this point to stay inside the menu.
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                // Closes BarMenu, after which no frames are added at the Bar's child level.
                __builder2.CloseComponent();
            }
            ));
            // Closing the outer Bar last balances the first OpenComponent and ends the render
            // tree.
            __builder.CloseComponent();


        }

    }
}
