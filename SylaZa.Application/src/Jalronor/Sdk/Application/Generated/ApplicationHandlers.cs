// The generated registration of this assembly's handlers, which AddApplication uses in place of
// scanning the assembly.
[assembly: Jalronor.Sdk.Application.Generated.i]
