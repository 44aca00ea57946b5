/*
 * Declares an internal, memberless class in the data namespace.
 */
namespace zenvevan.Data
{
    class JsonResponsesDocumentsByPlanTable
    {
    }
}
