/*
 * Deletes each web that the base class's matching selects, and only after ShouldProcess confirms
 * the deletion. Reverse is set before MatchingWebs runs, so descendants added after their parent
 * by -Recurse come out ahead of it. Child webs are then deleted before their parents. Webs that
 * still have child webs, and root webs, are reported as errors and are not deleted. Every failure
 * is written with WriteError, which does not stop the loop, so the remaining webs are still
 * processed.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace Community.SharePoint.Commands
{
    
        /// <summary>
        /// Deletes the matching SPWeb instances
        /// </summary>
        [Cmdlet(VerbsCommon.Remove, "Web", SupportsShouldProcess=true, ConfirmImpact=ConfirmImpact.Medium)]
        public class RemoveWebCommand : WebBaseCommand
        {
            [Parameter]
            public SwitchParameter Force
            {
                 get { return _force; }
                 set { _force = value;  }
            }

            protected override void ProcessRecord()
            {

                // In order to delete the child webs first, we need to reverse
                // the order returned
                Reverse = true;

                foreach (SPWeb web in this.MatchingWebs())
                {

                    // ShouldProcess returns false under -WhatIf or when the user declines, and the
                    // web is then skipped without any error.
                    if (ShouldProcess(web.Url, "Deleting"))
                    {
                        // Webs is read from this web object at this point, so a web whose children
                        // still exist is refused rather than deleted with them.
                        if (web.Webs.Count > 0) {
                            WriteDebug(String.Format("{0} has {1} sub webs.", web.Url, web.Webs.Count));
                        
                            Exception e = new Exception("Cannot delete web with children webs. URL: " + web.Url);
                            this.WriteError(new ErrorRecord(e, "Delete web failed.", ErrorCategory.InvalidOperation, web.Url));

                        } else if (web.IsRootWeb) {
                            WriteDebug(String.Format("{0} is a root web. Cannot delete a root web using Remove-Web", web.Url));

                            Exception e = new Exception("Cannot delete root web. Use Remove-Site instead.  URL: " + web.Url);
                            this.WriteError(new ErrorRecord(e, "Delete web failed.", ErrorCategory.InvalidOperation, web.Url));

                        } else
                        {
                            // Only Delete's own failure is caught here; it is recorded against the
                            // web's URL.
                            try
                            {
                                this.WriteVerbose(String.Format("Deleting web:{0}", web.Url));
                                web.Delete();
                            }
                            catch (Exception ex)
                            {
                                this.WriteError(new ErrorRecord(ex, "Remove-Web Failed.", ErrorCategory.InvalidOperation, web.Url));
                            }

                        }
                    }
                }

            }


        }
    

}
