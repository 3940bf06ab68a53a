/*
 * Sets up the app's router. It finds routable components in the assembly that holds Routes and
 * shows NotFoundPage when no route matches. For a matched route, it renders the page through
 * RouteView and then, after each navigation, moves focus to the first h1.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Rendering;

namespace SylaZa.Ui;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
         __builder.OpenComponent<Router>(0);
         __builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(Routes).Assembly);
         __builder.AddComponentParameter(2, nameof(Router.NotFoundPage), typeof(NotFoundPage));
         // The cast makes the lambda a RenderFragment<RouteData>, the template the Router calls
         // with each matched route's data.
         __builder.AddAttribute(3, nameof(Router.Found), (RenderFragment<RouteData>)( (routeData) => (__builder2) => {
            __builder2.OpenComponent<RouteView>(4);
            __builder2.AddComponentParameter(5, nameof(RouteView.RouteData), routeData);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(6, "\n        ");
            __builder2.OpenComponent<FocusOnNavigate>(7);
            __builder2.AddComponentParameter(8, nameof(FocusOnNavigate.RouteData), routeData);
            __builder2.AddComponentParameter(9, nameof(FocusOnNavigate.Selector), "h1");
            __builder2.CloseComponent();
         }));
         __builder.CloseComponent();
    }
}
