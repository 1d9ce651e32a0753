#!/usr/bin/env python3
"""Writes LocalizationResources.resx from LocalizationResources.Designer.cs.

Each designer property documents its value as "Looks up a localized string similar to <value>."
(the generator appends one "." and XML-escapes the text). Usage: resx-from-designer.py DESIGNER RESX
"""
import html, re, sys
from xml.sax.saxutils import escape

designer, resx = sys.argv[1], sys.argv[2]
text = open(designer, encoding="utf-8-sig").read()
entry = re.compile(r"/// <summary>\s*///   Looks up a localized string similar to (.*?)\n\s*/// </summary>\s*"
                   r"public static string (\w+) \{", re.S)
rows = []
for doc, name in entry.findall(text):
    value = "\n".join(re.sub(r"^\s*///", "", line) for line in doc.split("\n"))
    rows.append((name, html.unescape(value[:-1])))

with open(resx, "w", encoding="utf-8") as out:
    out.write('<?xml version="1.0" encoding="utf-8"?>\n<root>\n'
              '  <resheader name="resmimetype"><value>text/microsoft-resx</value></resheader>\n'
              '  <resheader name="version"><value>2.0</value></resheader>\n'
              '  <resheader name="reader"><value>System.Resources.ResXResourceReader, System.Windows.Forms, '
              'Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>\n'
              '  <resheader name="writer"><value>System.Resources.ResXResourceWriter, System.Windows.Forms, '
              'Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>\n')
    for name, value in rows:
        out.write(f'  <data name="{name}" xml:space="preserve">\n    <value>{escape(value)}</value>\n  </data>\n')
    out.write("</root>\n")
print(f"{len(rows)} keys written to {resx}")
