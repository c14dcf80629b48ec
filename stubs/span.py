#!/usr/bin/python3
# Stand-in for the SPAN calculator and the batch file that runs it (Span_BatchFilePath). It runs the
# script file that the report writes (var/span/script.txt, or the path given): "Load FILE" loads the
# risk parameter file or the position file, "Calc" computes each account's margin as the sum over
# its positions of |net| times the contract's scan rate (<pfCode>X</pfCode><scanRate>N</scanRate> in
# the parameter file), and "SaveCalcSummary FILE" writes that summary.
import os
import re
import sys

SCRIPT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'var', 'span', 'script.txt')
loaded, margins = [], {}
for line in open(sys.argv[1] if len(sys.argv) > 1 else SCRIPT):
    command, _, arg = line.strip().partition(' ')
    if command == 'Load':
        if not os.path.isfile(arg):
            sys.exit('Load: no such file: ' + arg)
        loaded.append(open(arg).read())
    elif command == 'Calc':
        text = ''.join(loaded)
        rates = dict(re.findall(r'<pfCode>([^<]+)</pfCode>\s*<scanRate>([\d.]+)</scanRate>', text))
        for account, body in re.findall(r'<acct>([^<]+)</acct>(.*?)</portfolio>', text, re.S):
            positions = re.findall(r'<pfCode>([^<]+)</pfCode>.*?<net>(-?[\d.]+)</net>', body)
            margins[account] = sum(abs(float(net)) * float(rates.get(code, 0)) for code, net in positions)
    elif command == 'SaveCalcSummary':
        with open(arg, 'w') as summary:
            summary.write('Account,Margin\n')
            for account in sorted(margins):
                summary.write('%s,%.2f\n' % (account, margins[account]))
