namespace Jalronor.Sdk.Application.Generated;

[System.CodeDom.Compiler.GeneratedCode("Jalronor.Sdk.Application.Generators", "1.0")]
internal sealed class GeneratedApplicationHandlers :
    global::Jalronor.Sdk.Application.DependencyInjection.ApplicationHandlersAttribute {
    public override void Register(global::Microsoft.Extensions.DependencyInjection.IServiceCollection services) {
    }
}
