/* Admin.js: named by the shop's script bundles (BundleConfig, ZeroCoolTheme); its own code is not in the source, so this placeholder is empty. */
