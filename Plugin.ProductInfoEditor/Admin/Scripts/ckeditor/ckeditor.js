/* ~/Admin/Scripts/ckeditor/ckeditor.js: CKEditor 4, which the ProductInfoEditor plug-in names as an admin script.
   The first commit ships no copy of it: a placeholder (put CKEditor 4's ckeditor.js here to edit in the browser). */
