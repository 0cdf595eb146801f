// The admin's page navigation (admin.aspx, the wizards, the first-page pages and the admin controls they load):
// the hidden fields Page_Action and Page_ActionData of the page's form PageNav, help links and new windows.
function PageNavForm() {
    return document.getElementById('PageNav') || document.forms[0];
}
function PageNavSet(id, value) {
    var element = document.getElementById(id);
    if (!element) {
        element = document.createElement('input');
        element.type = 'hidden';
        element.id = element.name = id;
        PageNavForm().appendChild(element);
    }
    element.value = value;
}
function PageNavigate(action, data) {
    PageNavSet('Page_Action', action);
    if (data !== undefined && data !== null)
        PageNavSet('Page_ActionData', data);
    PageNavForm().submit();
}
function PageNavBack() { PageNavigate('Back'); }
function PageNavNext() { PageNavigate('Next'); }
function PageNavFinish() { PageNavigate('Finish'); }
function PageNavCancel() { PageNavigate('Cancel'); }
function PageNavOK() { PageNavigate('OK'); }
function PageNavClose() {
    if (window.opener) {
        window.opener.focus();
        window.close();
    } else {
        window.location.href = 'admin.aspx';
    }
}
function OpenNewWizard(file) {
    var wizard = window.open(file, 'AdminWizard', 'width=800,height=600,resizable=yes,scrollbars=yes');
    if (!wizard)
        window.location.href = file;
}
function OpenNewWindow(url) {
    if (!window.open(url, '_blank'))
        window.location.href = url;
}
function ToggleInfoPopup(url) {
    if (url)
        OpenNewWindow(url);
}
function ToggleHelpSidebar(url) {
    ToggleInfoPopup(url);
}
// Detail pages shown in the frame SCDetails of a list view (SelectControl, the module tree editor).
function navigateDetails(url) {
    var frame = document.getElementById('SCDetails') || document.getElementById('DetailsFrame');
    if (frame)
        frame.src = url;
    else
        window.location.href = url;
}
// Opens the address typed in a URL input (Controls.UrlInput) in a new window.
function CheckUrl(id) {
    var input = document.getElementById(id);
    if (input && input.value)
        OpenNewWindow(input.value);
}
// Colour fields (HtmlBuilder.ColorPickerControl, ControlInput): <id>_ColorCode holds the code, <id>_ColorPreview
// shows it; ColorPicker.aspx writes the picked colour back into <id>_ColorCode.
function OpenColorPicker(id) {
    CreatePopupIFrame('colorselect', 'Colour', 'ColorPicker.aspx?ElementID=' + encodeURIComponent(id), 320, 260);
}
function UpdateColorPicker(id) {
    var code = document.getElementById(id + '_ColorCode'), preview = document.getElementById(id + '_ColorPreview');
    if (code && preview)
        preview.style.backgroundColor = code.value;
}
// Sets a form field and leaves the submit to the caller (HTMLBlock's search button).
function UpdateInputValue(id, value) {
    var element = document.getElementById(id) || document.getElementsByName(id)[0];
    if (element)
        element.value = value;
}
// The basic setup wizard's languages: at least one language stays enabled, and the default language list offers
// the enabled ones.
function LanguageToggleCheck(checkboxId, dropdownId) {
    var boxes = document.querySelectorAll('input[id^="BCEnable_"]'), enabled = [];
    for (var i = 0; i < boxes.length; i++)
        if (boxes[i].checked)
            enabled.push(boxes[i].value);
    var box = document.getElementById(checkboxId);
    if (enabled.length == 0 && box) {
        box.checked = true;
        enabled.push(box.value);
    }
    var list = document.getElementById(dropdownId) || document.getElementsByName(dropdownId)[0];
    for (var j = 0; list && j < list.options.length; j++)
        list.options[j].disabled = enabled.indexOf(list.options[j].value) < 0;
}
// The new/copy choice of the layout wizards (Controls.NewCopyAction): the list to copy from is used for "copy" only.
function UpdateFLActionState(id, action) {
    var list = document.getElementsByName(id + '_CopyFirstPage')[0];
    if (list)
        list.disabled = action != 'copy';
}
