/*
 * Supplies the HTML that wraps a log written as table rows. The header opens the page, an empty
 * summaryLog div and a table, and the footer closes the table and adds a script. When the page
 * loads, the script finds the cells with class errorTag and warningTag (the classes that
 * StyleLog.Error and StyleLog.Warning emit) and adds a clickable "Warnings(n)" or "Errors(n)"
 * heading to summaryLog for each kind that occurs. Clicking a heading shows or hides a numbered
 * list of copies of those cells.
 */
using System;

namespace ScriptEngine
{
    static class HtmlLogTemplate
    {
        public static string HtmlHeader(string title)
        {
            // The title is inserted as is, and the table is left open so rows can follow until
            // HtmlFooter closes it.
            return String.Format(
                "<HTML><head><meta http-equiv='content-type' content='text/html; charset=utf-8'/>" +
                "<title>{0}</title></head><body>" +
                "<div id='summaryLog'></div>" +
                "<table>", title);
        }

        public static string HtmlFooter()
        {
            // The script comes after the closing table tag, so every row cell already exists when
            // it runs.
            return String.Format("</table>{0}</body></html>", JavaScript());
        }

        private static string JavaScript()
        {
            // The script redefines document.getElementsByClassName to match the class as a whole
            // word; the C# "\\b" reaches JavaScript as a string that becomes the regex \b.
            // CreateSummaryItem is called before it appears in the text, which works because
            // function declarations are hoisted. Each summary div starts with only its heading, so
            // ShowContent treats one child as collapsed and builds the list, and otherwise removes
            // the first OL. Warnings are added before Errors, so a page with both shows the
            // Warnings heading first.
            return @"<script language='javascript'>
	                    document.getElementsByClassName = function(cl) { 
                        var retnode = []; 
                        var myclass = new RegExp('\\b'+cl+'\\b'); 
                        var elem = this.getElementsByTagName('*'); 
                        for (var i = 0; i < elem.length; i++) {         var classes = elem[i].className; 
                        if (myclass.test(classes)) retnode.push(elem[i]); 
                        } 
                        return retnode;
	                    };
                        
	                    var summaryObjects = new Object();

	                    var summaryLog = document.getElementById('summaryLog');
                        var div = document.createElement('DIV'); 
                        var d = document.getElementsByClassName('errorTag');
                        var w = document.getElementsByClassName('warningTag');
                        
                        if (w.length != 0) {
                            var h = 'Warnings('+ w.length + ')';
                            var el = CreateSummaryItem(h, 'Warnings', 'color:orange;', w);
                            summaryObjects['Warnings'] = el;
                        }
                        if (d.length != 0) {
                            var h = 'Errors(' + d.length + ')';
                            var el = CreateSummaryItem(h, 'Errors', 'color:red;',d);
                            summaryObjects['Errors'] = el;
                        }
                        
                        function CreateSummaryItem(title, elementId, style, collection) {
                            var h = document.createElement('H3');
                            h.innerHTML = title;
                            h.style.cssText = style;
                            h.style.cursor = 'pointer';
                            h.id = elementId;
                            h.setAttribute('onclick', 'ShowContent(this);');
                            var newDiv = document.createElement('DIV');
                            newDiv.appendChild(h);
                            summaryLog.appendChild(newDiv);

                            var result = new Object();
                            result['collection'] = collection;
                            result['el'] = newDiv;
                            return result;
                        }
                        
                        function ShowContent(obj) {
                            var currentEl = summaryObjects[obj.id];
                            var targetCanvas = currentEl['el'];

                            if (targetCanvas.children.length == 1) {
                                ShowElements(currentEl['collection'], targetCanvas);
                            }
                            else {
                                HideContent(targetCanvas);
                            }
                        }
 
                        function HideContent(obj) {
                            var list = obj.getElementsByTagName('OL');
                            obj.removeChild(list[0]);
                        }

                        function ShowElements(obj, targetCanvas) {
                            if (obj.length == 0) return;

                            var ol = document.createElement('OL');
                            for (var i = 0; i < obj.length; i++) {
                                li = document.createElement('LI');
                                li.innerHTML = obj[i].innerHTML;
                                ol.appendChild(li);
                            }
                            targetCanvas.appendChild(ol);
                        }
                    </script>";
        }
    }
}
