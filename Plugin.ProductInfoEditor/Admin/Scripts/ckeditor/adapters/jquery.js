/* ~/Admin/Scripts/ckeditor/adapters/jquery.js: CKEditor 4's jQuery adapter, named by the ProductInfoEditor plug-in.
   The first commit ships no copy of it: a placeholder. */
