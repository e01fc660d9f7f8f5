/*
 * Page model for the visit start page, whose GET handler does nothing.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace SE_connectservice.Pages.Visit
{
    public class IndexModel : PageModel
    {
        public void OnGet()
        {

        }
    }
}
