// Placeholder: the admin pages name Scripts/jquery.js; the admin's own scripts do not use jQuery.
