namespace Schule_als_Staat.ApiClient;

public class SchuleForBasicListDto
{
    public int Id { get; set; }

    public string Name { get; set; } = "";
}
