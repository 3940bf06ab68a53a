namespace SylaZa.Infrastructure.CommandLine;

/// <summary>The seam over the user's PATH. Read and write whole — never append.</summary>
internal interface IUserPathVariable
{
    UserPath Read();
    /// <summary>
    /// Entries absent from path are lost, so start from Read's result.
    /// </summary>
    void Write(UserPath path);
}
