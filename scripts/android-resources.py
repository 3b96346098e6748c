#!/usr/bin/env python3
"""Makes the Android part's Resource class from its Resources/ folder with Debian's aapt, as the
Android build does: files are handed to aapt with lower-case names, and the ids aapt gives come back
under the names the files have (the names the code uses).
Usage: android-resources.py PROJECT_DIR OUT_DIR  (writes OUT_DIR/Resource.Designer.cs)"""
import os, re, shutil, subprocess, sys

project, out = sys.argv[1], sys.argv[2]
res, gen = os.path.join(out, 'res'), os.path.join(out, 'gen')
shutil.rmtree(res, ignore_errors=True)
names = {}
for folder, _, files in os.walk(os.path.join(project, 'Resources')):
    kind = os.path.basename(folder)
    for f in files:
        os.makedirs(os.path.join(res, kind), exist_ok=True)
        shutil.copy(os.path.join(folder, f), os.path.join(res, kind, f.lower()))
        names[os.path.splitext(f)[0].lower()] = os.path.splitext(f)[0]
os.makedirs(gen, exist_ok=True)
subprocess.run(['aapt', 'package', '-f', '-m', '-J', gen, '-M', os.path.join(project, 'Properties', 'AndroidManifest.xml'),
                '-S', res, '-I', '/usr/share/android-framework-res/framework-res.apk'], check=True)
java = open(os.path.join(gen, 'VelbeTro', 'DroidNative', 'R.java')).read()
lines = ['// Made by scripts/android-resources.py from aapt\'s R.java; not to be edited.',
         'namespace VelbeTro.DroidNative', '{', '\tpublic partial class Resource', '\t{']
for kind, body in re.findall(r'public static final class (\w+) \{(.*?)\}', java, re.S):
    fields = re.findall(r'public static final int (\w+)=(0x[0-9a-f]+);', body)
    if fields:
        lines += ['\t\tpublic partial class ' + kind.capitalize(), '\t\t{']
        lines += ['\t\t\tpublic const int %s = %s;' % (names.get(n, n), v) for n, v in fields]
        lines += ['\t\t}']
lines += ['\t}', '}', '']
open(os.path.join(out, 'Resource.Designer.cs'), 'w').write('\n'.join(lines))
