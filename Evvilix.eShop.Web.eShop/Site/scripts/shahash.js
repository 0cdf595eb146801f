// Hashes a logon's password the way the shop's server compares it (Evvilix.Sys.Lib.Cryptography.Crypto.GetShaHash):
// Base64 of SHA-1 over the UTF-16LE text of the lower-cased logon id followed by the password.
function shaHash(text) {
    var bytes = new Uint8Array(text.length * 2);
    for (var i = 0; i < text.length; i++) {
        var c = text.charCodeAt(i);
        bytes[2 * i] = c & 255;
        bytes[2 * i + 1] = c >> 8;
    }
    return crypto.subtle.digest('SHA-1', bytes).then(function (hash) {
        return btoa(String.fromCharCode.apply(null, new Uint8Array(hash)));
    });
}

// onsubmit of a logon form with the fields "userid" and "pwd": posts the hash instead of the password.
function hashLogonForm(form) {
    if (form.getAttribute('data-hashed')) {
        return true;
    }
    shaHash(form.userid.value.toLowerCase() + form.pwd.value).then(function (hash) {
        form.pwd.value = hash;
        form.setAttribute('data-hashed', '1');
        form.submit();
    });
    return false;
}
