namespace TeltaRen
{
    /// <summary>
    /// The kinds of list items a content block holds; the names are stored as text.
    /// </summary>
    public enum ContentType { afbeeldingen, videos, list_numbers, list_bullet }

    public enum LoginType { intro, loginform }

    public enum Les_page_content { beschrijving, vakken, beschrijvingExtra }
}
